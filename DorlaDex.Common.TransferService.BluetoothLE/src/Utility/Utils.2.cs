/*
 * Turns a byte array into uppercase hex without separators, e.g. {0x0A, 0xFF} gives "0AFF".
 */
namespace DorlaDex.Common.TransferService.BluetoothLE.Utility
{
    using System;

    /// <summary>
    /// Class Utils.
    /// </summary>
    public static class Utils
    {
        public static string ByteArrayToString(byte[] ba)
        {
            return BitConverter.ToString(ba).Replace("-", string.Empty);
        }
    }
}
