/*
 * Turns a byte array into uppercase hex with no separators, e.g. {0x0A, 0xFF} gives "0AFF".
 */
using System.Diagnostics.CodeAnalysis;

namespace DorlaDex.Common.TransferService.BluetoothLE.Utility
{
    public static class Utils
    {
        [ExcludeFromCodeCoverage]
        public static string ByteArrayToString(byte[] ba)
        {
            return BitConverter.ToString(ba).Replace("-", string.Empty);
        }
    }
}
