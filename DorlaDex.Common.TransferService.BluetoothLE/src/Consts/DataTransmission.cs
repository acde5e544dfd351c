/*
 * Holds process-wide, writable transfer settings that every caller shares. The two getters resolve
 * the transmit or receive packet length, and a positive per-call override takes precedence over
 * the matching static field.
 */
namespace DorlaDex.Common.TransferService.BluetoothLE.Consts;

public static class DataTransmission
{

    /// <summary>
    /// Overhead is 3 - see https://novelbits.io/bluetooth-low-energy-maximum-throughput-ble-part-3/
    /// 
    /// Max for BLE is 64 bytes
    /// 
    /// Nordic claims 244 bytes is possible (NordicHeaderOverhead = 16)
    /// 
    /// Android min MTU for extended advertisements = 22
    ///
    /// Best results were achieved using a MTU of 256 (the maximum)
    /// </summary>
    public static int GetTXMTULength(int overrideLength = 0)
    {
        var len = TXMTULength;
        // Only a strictly positive override wins. GetTXMTULength(128) returns 128, while 0 (the
        // default) or -5 falls back to the field's 20.
        if (overrideLength > 0)
        {
            len = overrideLength;
        }
        return len;
    }

    /// <summary>
    /// Uses the same override rule as the transmit getter, but reads the receive field.
    /// </summary>
    public static int GetRXMTULength(int overrideLength = 0)
    {
        var len = RXMTULength;
        if (overrideLength > 0)
        {
            len = overrideLength;
        }
        return len;
    }

    /// <summary>
    /// This is a writable static, so a new value changes every later call that passes no override.
    /// </summary>
    public static int TXMTULength = 20; // Set to passed value and max out at Max on desktop(256), Android has its own handling
    public static int RXMTULength = 20; // Using 60 causes decoding errors

    public static int MTUOverhead = 3; // header / overhead on top of the mtu so total bytes is mtu + 3 - might be different on receiving side / might need adjusting depending on bluetooth stack and size

    // This is the data send speed the host will use for sending
    public static int SendDelay = 1; // Must be positive, offset in seconds from the current data transmission speed. This is added to current send speed so test how fast it will work to a sensible minimum basis.
}
