/*
 * Holds one sighted device's name, address, raw signal strength in dBm, time seen and a count, all
 * as settable properties.
 */
namespace DorlaDex.Common.TransferService.BluetoothLE.Models
{
    public class AdvertisementDevice
    {
        public string? Name { get; set; }
        public ulong Address { get; set; }
        public short RawSignalStrengthInDBm { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public int Count { get; set; }
    }
}
