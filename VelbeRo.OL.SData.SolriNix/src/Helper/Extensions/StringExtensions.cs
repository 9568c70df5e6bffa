using System.Linq;

namespace VelbeRo.OL.SData.SolriNix.Helper.Extensions
{
    /// <summary>
    /// Extension class for string functions.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Counts one specific character on a string from the beginning of the string.
        /// </summary>
        /// <param name="check">A string to be checked.</param>
        /// <param name="character">A character to be counted.</param>
        /// <param name="BreakUntil">Integer value to trigger            
        /// , where the count process will be break. Value less than or equal zero
        /// causes counting char in whole string process!</param>
        /// <returns>Number of found chars.</returns>
        public static int CharOccurence(this string check, char character, int BreakUntil)
        {
            int occurence = 0;

            for (int i = 0; i < check.Length; i++)
            {
                if (check[i] == character)
                {
                    occurence++;

                    // A limit of zero or less counts the whole string. For example, "a.b.c" with
                    // '.' and a limit of 1 returns 1.
                    if ((BreakUntil > 0) && (occurence == BreakUntil))
                    {
                        break;
                    }
                }
            }

            return occurence;
        }
    }
}
