/*
 * Logging contract with four severity levels, each accepting any object as its message.
 */
namespace GameLogic.Interfaces
{
    public interface ILogger
    {
        void Debug(object msg);
        void Warning(object msg);
        void Info(object msg);
        void Error(object msg);
    }
}
