/*
 * Sends library log output through a static ILogger that must be assigned before the first call,
 * and provides a console ILogger that prefixes each line with "NetLib:" and its level.
 */
using GameLogic.Interfaces;
using System;
using System.Diagnostics;

namespace NetLib
{
    static class Logger
    {
        internal static ILogger logger;

        /// <summary>
        /// Calls to Debug are compiled out unless DEBUG is defined, so their argument expressions
        /// are not evaluated either.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Debug(object message)
        {
            logger.Debug(message);
        }

        /// <summary>
        /// Error is not conditional, so errors reach the logger in every build.
        /// </summary>
        public static void Error(object message)
        {
            logger.Error(message);
        }
    }

    class ConsoleLogger : ILogger
    {
        public void Debug(object msg)
        {
            // Null messages are skipped and produce no output.
            if (msg != null)
            {
                Console.WriteLine("NetLib:DEBUG: " + msg.ToString());
            }
        }

        public void Warning(object msg)
        {
            if (msg != null)
            {
                Console.WriteLine("NetLib:WARNING: " + msg.ToString());
            }
        }

        public void Info(object msg)
        {
            if (msg != null)
            {
                Console.WriteLine("NetLib:INFO: " + msg.ToString());
            }
        }

        public void Error(object msg)
        {
            if (msg != null)
            {
                Console.WriteLine("NetLib:ERROR: " + msg.ToString());
            }
        }
    }
}
