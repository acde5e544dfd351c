namespace DorlaDex.Common.Utilities
{
    /// <summary>
    /// Reads and writes a bitmap held in a byte array. Bit numbers count from 1: bit 1 is the
    /// lowest bit of the byte at offset, bit 9 the lowest bit of the next byte.
    /// </summary>
    public static class AsBitmap
    {
        public static bool IsBitSet(byte[] data, int offset, int bitNumber)
        {
            var index = offset + (bitNumber - 1) / 8;
            return data != null && bitNumber > 0 && index < data.Length && (data[index] & (1 << ((bitNumber - 1) % 8))) != 0;
        }

        public static void SetBit(byte[] data, int offset, int bitNumber)
        {
            data[offset + (bitNumber - 1) / 8] |= (byte)(1 << ((bitNumber - 1) % 8));
        }
    }
}
