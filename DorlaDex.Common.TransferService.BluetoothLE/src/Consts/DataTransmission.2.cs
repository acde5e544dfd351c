namespace DorlaDex.Common.TransferService.BluetoothLE.Consts
{
    /// <summary>
    /// Transmission signals container static class.
    /// </summary>
    public static class DataTransmission
    {
        /// <summary>
        /// Returns the override when it is positive, otherwise TXMTULength; zero or negative
        /// overrides fall back, so GetTXMTULength(0) gives 20 and GetTXMTULength(185) gives 185.
        /// </summary>
        public static int GetTXMTULength(int overrideLength = 0)
        {
            int length = TXMTULength;

            if (overrideLength > 0)
                length = overrideLength;

            return length;
        }
        /// <summary>
        /// Same rule as the send side but falls back to RXMTULength, so the two directions can be
        /// tuned separately.
        /// </summary>
        public static int GetRXMTULength(int overrideLength = 0)
        {
            int length = RXMTULength;

            if (overrideLength > 0)
                length = overrideLength;

            return length;
        }
        /// <summary>
        /// Bytes per send
        /// </summary>
        public static int TXMTULength = 20; // Absolute minimum in BLE protocol specification
        /// <summary>
        /// These are mutable statics, so a change here affects every later caller in the process.
        /// </summary>
        public static int RXMTULength = 20; // Absolute minimum in BLE protocol specification
        /// <summary>
        /// MTU overhead size
        /// </summary>
        public static int MTUOverhead = 3;
        /// <summary>
        /// Delay between each notification send
        /// </summary>
        public static int SendDelay = 1; // time in ms to give slower devices (Android)
    }
}
