using System;
using GameLogic.Interfaces;

namespace GameLogic.Utility
{
    /// <summary>
    /// Writes each message to the console, prefixed with the logger's name and the level.
    /// </summary>
    public class Logger : ILogger
    {
        string name;

        public Logger(string name = "")
        {
            this.name = name;
        }

        public void Debug(object msg) { Write("Debug", msg); }
        public void Info(object msg) { Write("Info", msg); }
        public void Warning(object msg) { Write("Warning", msg); }
        public void Error(object msg) { Write("Error", msg); }

        void Write(string level, object msg)
        {
            Console.WriteLine("[" + name + "] " + level + ": " + msg);
        }
    }
}
