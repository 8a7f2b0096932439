namespace BradeVik.KillerQueenX.Extensions 
{
    /// <summary>
    /// Extension methods for strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Return a new string consisting of the first characters of 'this' string.
        /// </summary>
        public static string Truncate(this string nickname, int amt)
        {
            // Null stays null rather than becoming empty.
            if(string.IsNullOrEmpty(nickname)) return nickname;
            
            if(nickname.Length > amt)
            {
                // A negative amt makes Substring throw; "Queenie" with amt 3 gives "Que".
                return nickname.Substring(0, amt);
            }
            
            return nickname;
        }
    }
}
