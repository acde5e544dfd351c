/*
 * Static helpers for CRC-32 checksums, hex conversion, card-name cleaning and recognising
 * user-cancel or timeout replies. Each reply check first compares the leading length byte, then
 * searches the ASCII decoding of the whole reply for the expected text.
 */
using System.Text;
using System.Linq;
using System;
using System.Collections.Generic;

namespace DorlaDex.Common.TransferService.Core
{
    public static class Utils
    {
        public static bool EchoReceivedMessages = false;

        public static uint CalcCRC(byte[] ba)
        {
            // Computes the standard CRC-32 through Force.Crc32. CalcCRCString formats it as eight
            // upper-case hex digits, so 255 gives 000000FF.
            return Force.Crc32.Crc32Algorithm.Compute(ba);
        }

        public static string CalcCRCString(byte[] ba)
        {
            return CalcCRC(ba).ToString("X8");
        }

        public static string ByteArrayToString(byte[] ba)
        {
            var hex = "";

            // Null or empty input gives an empty string; bytes 0A FF give "0AFF".
            if (ba != null && ba.Length > 0)
                hex = BitConverter.ToString(ba).Replace("-", string.Empty);

            return hex;
        }

        public static byte[] StringToByteArray(string hex)
        {
            var ba = new byte[0];

            if (!string.IsNullOrEmpty(hex))
            {
                // Spaces are removed first, so "0A FF" gives bytes 10 and 255.
                hex = hex.Replace(" ", "");

                // An odd-length string throws on its last digit, because Substring asks for two
                // characters; a non-hex pair throws from Convert.ToByte.
                ba = Enumerable.Range(0, hex.Length)
                         .Where(x => x % 2 == 0)
                         .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                         .ToArray();
            }

            return ba;
        }

        /// <summary>
        /// The card number shown for a card: its advertised name without control characters and
        /// surrounding spaces; null gives "".
        /// </summary>
        public static string FormatCardNumber(string name)
        {
            return DorlaDex.Common.Utilities.StringHelper.GetCleanString(name);
        }

        public static string UserCancelled = "User Cancelled";
        public static string UserTimeout = "User Timeout";

        public static bool IsCancelledResponse(IReadOnlyList<byte> responseData)
        {
            // The first byte must equal the text length plus one, which is 15 for "User Cancelled"
            // and 13 for "User Timeout". An empty reply throws on the index read.
            return responseData[0] == UserCancelled.Length + 1 && DataContainText(responseData, UserCancelled);
        }

        public static bool IsTimeoutResponse(IReadOnlyList<byte> responseData)
        {
            return responseData[0] == UserTimeout.Length + 1 && DataContainText(responseData, UserTimeout);
        }

        private static bool DataContainText(IEnumerable<byte> responseData, string text)
        {
            // Every byte is decoded, including the length byte, so the text may sit anywhere in
            // the reply.
            return Encoding.ASCII.GetString(responseData.ToArray()).Contains(text);
        }
    }
}
