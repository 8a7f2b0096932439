/*
 * Test ILogger whose four levels all discard the message, so code under test can log without
 * producing output.
 */
using GameLogic.Utility;
using GameLogic.Interfaces;
using Newtonsoft.Json;
using GameLogic.ServerCommands;

namespace GameLogic.Tests
{
    class Logger : ILogger
    {
        public void Info(object msg) { }
        public void Debug(object msg) { }
        public void Warning(object msg) { }
        public void Error(object msg) { }
    }
   
}
