namespace DorlaDex.Common.TransferService.Core.Enum
{
    /// <summary>
    /// Transport in use, with Unknown as the zero default.
    /// </summary>
    public enum CommsType
    {
        Unknown = 0,
        BLE = 1,
        UDP = 2,
        SER = 3,
        REST = 4,
        VC = 5,
        NFC = 6,
        Both = 7,
        BluetoothLE = BLE,
        bluetooth = BLE,
        serial = SER,
    }
}
