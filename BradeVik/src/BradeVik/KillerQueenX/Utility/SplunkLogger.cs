/*
 * SplunkFormatter serializes any value to JSON with Json.NET default settings, while every
 * SplunkLogger method has an empty body, so messages logged through it are discarded.
 */
using Newtonsoft.Json;
using GameLogic.Interfaces;

namespace BradeVik.KillerQueenX.Utility
{
    public class SplunkFormatter : ISplunkMessageFormatter
    {
        public string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }

    public class SplunkLogger : ILogger
    {
        #region ILogger implementation

        public void Debug(object msg)
        {
        }

        public void Warning(object msg)
        {
        }

        public void Info(object msg)
        {
        }

        public void Error(object msg)
        {
        }

        #endregion
    }
}
