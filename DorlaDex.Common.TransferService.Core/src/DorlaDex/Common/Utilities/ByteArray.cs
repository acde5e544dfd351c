using System.Text;

namespace DorlaDex.Common.Utilities
{
    /// <summary>
    /// Conversions between byte arrays and text.
    /// </summary>
    public static class ByteArray
    {
        public static byte[] FromAsciiString(string text)
        {
            return Encoding.ASCII.GetBytes(text ?? string.Empty);
        }

        /// <summary>
        /// Uppercase hex, two digits a byte, no separators; null gives "".
        /// </summary>
        public static string ByteArrayToString(byte[] data)
        {
            return data == null ? string.Empty : Convert.ToHexString(data);
        }
    }
}
