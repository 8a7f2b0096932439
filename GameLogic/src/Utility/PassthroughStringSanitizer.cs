using GameLogic.Interfaces;

namespace GameLogic.Utility
{
    /// <summary>
    /// Hands every string back unchanged.
    /// </summary>
    public class PassthroughStringSanitizer : IStringSanitizer
    {
        public string SanitizeString(string value)
        {
            return value;
        }
    }
}
