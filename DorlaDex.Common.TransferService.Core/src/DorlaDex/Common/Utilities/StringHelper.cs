namespace DorlaDex.Common.Utilities
{
    public static class StringHelper
    {
        /// <summary>
        /// Drops NULs and other control characters and trims the rest; null gives "".
        /// </summary>
        public static string GetCleanString(string text)
        {
            return new string((text ?? string.Empty).Where(c => !char.IsControl(c)).ToArray()).Trim();
        }
    }
}
