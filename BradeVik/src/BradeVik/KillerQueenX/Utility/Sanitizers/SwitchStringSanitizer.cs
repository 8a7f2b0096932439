/*
 * Implements IStringSanitizer by logging each input at debug level and returning an empty string
 * whatever the input.
 */
using Rewired;
using GameLogic.Interfaces;

namespace BradeVik.KillerQueenX.Utility.Sanitizers
{
    public class SwitchStringSanitizer : IStringSanitizer
    {
        #region IStringSanitizer implementation

        public string SanitizeString(string inText)
        {
            Logger.Log.Debug("SwitchStringSanitizer called for: " + inText);
            return "";
        }

        #endregion
    }
}
