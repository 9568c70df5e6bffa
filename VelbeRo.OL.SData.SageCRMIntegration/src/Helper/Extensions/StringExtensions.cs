namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Extensions
{
    public static class StringExtensions
    {
        

        /// <summary>
        /// Check the occurance of a character within the string
        /// </summary>
        /// <param name="check">String container to check within.</param>
        /// <param name="character">Letter to check for</param>
        /// <param name="breakUntil">Break loop at this value</param>
        /// <returns>Count of character occurances in string until break at param:breakUntil limit</returns>
        public static int CharOccurence(this string check, char character, int breakUntil = 0)
        {
            // Counting stops early when breakUntil is positive; zero or less counts the whole
            // string.
            int count = 0;

            for (int i = 0; i < check.Length; i++)
            {
                if (check[i] == character)
                {
                    count++;
                    // Example: "a/b/c/d" with '/' and breakUntil 2 returns 2.
                    if (breakUntil > 0 && count == breakUntil) //allow break when between de and to is to much (needed for callers nogobreakbetween2slashescount as example )
                        break;
                }
            }
            return count;
        }
    }
}
