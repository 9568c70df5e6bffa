namespace VelbeRo.OL.SData.Shared.Extensions
{
    /// <summary>
    /// Class ToOlDbBooleanValueExtension.
    /// </summary>
    public static class ToOlDbBooleanValueExtension
    {
        /// <summary>
        /// To the database boolean value.
        /// </summary>
        public static short ToOlDbBooleanValue(this bool value)
        {
            // The ERP database stores true as -1 and false as 0, not 1 and 0.
            return (short)(value ? -1 : 0);
        }
    }
}
