/*
 * Provides float and double helpers for comparing within a tolerance, clamping, interpolating and
 * easing. Clamp and Lerp take their arguments as (min, value, max) and (start, t, end), with the
 * variable in the middle. The ease-out curves normalize elapsed time by the duration, return start
 * at time 0 and end at time == duration, and do not clamp time.
 */
using System;

namespace GameLogic.Math
{
    public static class Mathf
    {
        /// <summary>
        /// The comparison is inclusive, so values exactly 0.0001 apart still count as equal.
        /// </summary>
        public static bool Approximately(float f1, float f2)
        {
            float epsilon = 0.0001f;

            return Approximately(f1, f2, epsilon);
        }

        public static bool Approximately(float f1, float f2, float epsilon)
        {
            return System.Math.Abs(f1 - f2) <= epsilon;
        }

        public static bool Approximately(double f1, double f2)
        {
            double epsilon = 0.9999999747378752E-4;

            return Approximately(f1, f2, epsilon);
        }

        public static bool Approximately(double f1, double f2, double epsilon)
        {
            return System.Math.Abs(f1 - f2) <= epsilon;
        }

        public static float Square(float value)
        {
            return value * value;
        }

        /// <summary>
        /// Value is checked against min first, so when min &gt; max any value below min returns
        /// min.
        /// </summary>
        public static float Clamp(float min, float value, float max)
        {
            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }
            return value;
        }

        public static int Clamp(int min, int value, int max)
        {
            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }
            return value;
        }

        /// <summary>
        /// Extension form, such as x.Normalize(10, 20): 15 gives 0.5 and 25 gives 1.5, which is
        /// clamped to 1. A zero-length range returns 0 instead of dividing by zero.
        /// </summary>
        public static float Normalize(this float value, float min, float max)
        {
            float result = 0;
            float lenght = max - min;

            if (lenght != 0)
            {
                result = (value - min) / lenght;
                result = Clamp01(result);
            }

            return result;
        }

        public static float Clamp01(float value)
        {
            return Clamp(0f, value, 1f);
        }

        /// <summary>
        /// t is not clamped, so the result extrapolates: start 0, end 10, t 2 gives 20.
        /// </summary>
        public static float Lerp(float start, float t, float end)
        {
            return (1 - t) * start + t * end;
        }

        public static float Lerp01(float start, float t, float end)
        {
            return Lerp(start, Clamp01(t), end);
        }

        /// <summary>
        /// With start 0, end 10, duration 2 and time 1, t becomes 0.5 and the result is
        /// -10*0.5*(-1.5) = 7.5, ahead of linear 5.
        /// </summary>
        public static float QuadraticEaseOutCurve(float time, float startSpeed, float endSpeed, float duration)
        {
            float length = endSpeed - startSpeed;
            time /= duration;
            return (-length) * time * (time - 2) + startSpeed;
        }

        /// <summary>
        /// Shifting t to t-1 makes the cube run from -1 to 0, so the factor goes from 0 at the
        /// start to 1 at the end.
        /// </summary>
        public static float CubicEaseOutCurve(float time, float startSpeed, float endSpeed, float duration)
        {
            float length = endSpeed - startSpeed;
            time /= duration;
            --time;
            return length * (time * time * time + 1) + startSpeed;
        }

        /// <summary>
        /// At t=0 the factor (1-1) is 0, giving start; at t=1 it is -(0-1), giving start plus the
        /// full length.
        /// </summary>
        public static float QuarticEaseOutCurve(float time, float startSpeed, float endSpeed, float duration)
        {
            float length = endSpeed - startSpeed;
            time /= duration;
            --time;
            return -length * (time * time * time * time - 1) + startSpeed;
        }

        public static float QuinticEaseOutCurve(float time, float startSpeed, float endSpeed, float duration)
        {
            float length = endSpeed - startSpeed;
            time /= duration;
            --time;
            return length * (time * time * time * time * time + 1) + startSpeed;
        }

        /// <summary>
        /// sin runs from 0 to 1 as time goes from 0 to duration, so the result moves from
        /// startSpeed to endSpeed.
        /// </summary>
        public static float EaseOutSine(float time, float startSpeed, float endSpeed, float duration)
        {
            return (endSpeed - startSpeed) * (float)System.Math.Sin(time / duration * (float)(System.Math.PI / 2)) + startSpeed;
        }
    }
}
