using System;

namespace DorlaDex.Common.TransferService.BluetoothLE.Models
{
    /// <summary>
    /// Class AdvertisementDevice.
    /// </summary>
    public class AdvertisementDevice
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        public ulong Address { get; set; }

        /// <summary>
        /// Gets or sets the raw signal strength in d bm.
        /// </summary>
        /// <value>The raw signal strength in d bm.</value>
        public short RawSignalStrengthInDBm { get; set; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count { get; set; }
    }
}
