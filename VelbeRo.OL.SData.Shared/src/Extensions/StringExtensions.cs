namespace VelbeRo.OL.SData.Shared.Extensions
{
    /// <summary>
    /// Class StringExtensions.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Chars the occurence.
        /// </summary>
        /// <param name="check">The check.</param>
        /// <param name="character">The character.</param>
        /// <param name="breakUntil">The break until.</param>
        /// <returns>System.Int32.</returns>
        public static int CharOccurence(this string check, char character, int breakUntil = 0)
        {
            // Counts occurrences of the character, stopping early once breakUntil is reached. A
            // breakUntil of zero or less counts them all. For example, "a.b.c" with '.' and 1
            // returns 1.
            int occurence = 0;
            for (var i = 0; i < check.Length; i++)
            {
                if (check[i] == character)
                {
                    occurence++;
                    if (breakUntil > 0 && occurence == breakUntil)
                    {
                        break;
                    }
                }
            }

            return occurence;
        }
    }
}
