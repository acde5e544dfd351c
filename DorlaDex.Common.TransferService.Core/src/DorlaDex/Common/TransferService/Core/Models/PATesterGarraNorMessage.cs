/*
 * Builds packed factory-test request messages. Each method creates a MessageBase with
 * CreateMessageBase, passing its own PATesterGarraNorMessageType (1 to 14) and always true. It then
 * fills the matching request type and returns the bytes from MessageBaseHelper.PackMessage.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using global::TransferService.Core.Models;
using DorlaDex.Common.TransferService.Core.Enum;

public static class PATesterGarraNorMessage
{
    #region request messages
    /// <summary>
    /// Number 1, sent as a PATesterGarraNorParameterRequest holding the single int at key 2.
    /// </summary>
    public static byte[] CreateGetDeviceDetails(int parameter)
    {
        var request = new PATesterGarraNorParameterRequest(MessageBaseHelper.CreateMessageBase((int)PATesterGarraNorMessageType.GetDeviceDetails, true)) {
            Parameter = parameter
        };

        return MessageBaseHelper.PackMessage(request);
    }

    /// <summary>
    /// Number 2; it has the same request shape as number 1, so only the number passed to
    /// CreateMessageBase differs.
    /// </summary>
    public static byte[] CreateGetPowerDetails(int parameter)
    {
        var request = new PATesterGarraNorParameterRequest(MessageBaseHelper.CreateMessageBase((int)PATesterGarraNorMessageType.GetPowerDetails, true))
        {
            Parameter = parameter
        };

        return MessageBaseHelper.PackMessage(request);
    }

    /// <summary>
    /// Number 3, one int parameter like the two above.
    /// </summary>
    public static byte[] CreatePerformBeepTest(int parameter)
    {
        var request = new PATesterGarraNorParameterRequest(MessageBaseHelper.CreateMessageBase((int)PATesterGarraNorMessageType.PerformBeepTest, true))
        {
            Parameter = parameter
        };

        return MessageBaseHelper.PackMessage(request);
    }

    /// <summary>
    /// Number 4, the only builder sending three values, all through PerformDisplayTestRequest.
    /// </summary>
    public static byte[] CreatePerformDisplayTest(int screenMode, int autoSwitchScreen, int switchScreenTimeMs)
    {
        var request = new PerformDisplayTestRequest(MessageBaseHelper.CreateMessageBase((int)PATesterGarraNorMessageType.PerformDisplayTest, true))
        {
            ScreenMode = screenMode,
            AutoSwitchScreen = autoSwitchScreen,
            SwitchScreenTimeMs = switchScreenTimeMs
        };

        return MessageBaseHelper.PackMessage(request);
    }

    /// <summary>
    /// Number 5; the mode goes in GetKeypadStatusRequest at key 2, the same key that Parameter uses
    /// elsewhere.
    /// </summary>
    public static byte[] CreateGetKeypadStatus(int mode)
    {
        var request = new GetKeypadStatusRequest(MessageBaseHelper.CreateMessageBase((int)PATesterGarraNorMessageType.GetKeypadStatus, true))
        {
            Mode = mode
        };

        return MessageBaseHelper.PackMessage(request);
    }

    /// <summary>
    /// Number 6, a single int parameter.
    /// </summary>
    public static byte[] CreateGetTamperStatus(int parameter)
    {
        var request = new PATesterGarraNorParameterRequest(MessageBaseHelper.CreateMessageBase((int)PATesterGarraNorMessageType.GetTamperStatus, true))
        {
            Parameter = parameter
        };

        return MessageBaseHelper.PackMessage(request);
    }

    /// <summary>
    /// Number 7, a single int parameter.
    /// </summary>
    public static byte[] CreatePerformBLETest(int parameter)
    {
        var request = new PATesterGarraNorParameterRequest(MessageBaseHelper.CreateMessageBase((int)PATesterGarraNorMessageType.PerformBLETest, true))
        {
            Parameter = parameter
        };

        return MessageBaseHelper.PackMessage(request);
    }

    /// <summary>
    /// Number 8; the file id goes at key 2 and the timeout at key 3.
    /// </summary>
    public static byte[] CreatePerformSRAMTest(int fileId, int timeout)
    {
        var request = new PATesterGarraNorSRAMTestRequest(MessageBaseHelper.CreateMessageBase((int)PATesterGarraNorMessageType.PerformSRAMTest, true))
        {
            FileId = fileId,
            Timeout = timeout
        };

        return MessageBaseHelper.PackMessage(request);
    }

    /// <summary>
    /// Number 9; same two values and keys as the SRAM request, carried by the QSPI request type.
    /// </summary>
    public static byte[] CreatePerformQSPITest(int fileId, int timeout)
    {
        var request = new PATesterGarraNorQSPITestRequest(MessageBaseHelper.CreateMessageBase((int)PATesterGarraNorMessageType.PerformQSPITest, true))
        {
            FileId = fileId,
            Timeout = timeout
        };

        return MessageBaseHelper.PackMessage(request);
    }

    /// <summary>
    /// Number 10; mode and timeout go at keys 2 and 3 of PerformNFCTestRequest.
    /// </summary>
    public static byte[] CreatePerformNFCTest(int mode, int timeout)
    {
        var request = new PerformNFCTestRequest(MessageBaseHelper.CreateMessageBase((int)PATesterGarraNorMessageType.PerformNFCTest, true))
        {
            Mode = mode,
            Timeout = timeout
        };

        return MessageBaseHelper.PackMessage(request);
    }

    /// <summary>
    /// Number 11, a single int parameter.
    /// </summary>
    public static byte[] CreateGetRTCDetails(int parameter)
    {
        var request = new PATesterGarraNorParameterRequest(MessageBaseHelper.CreateMessageBase((int)PATesterGarraNorMessageType.GetRTCDetails, true))
        {
            Parameter = parameter
        };

        return MessageBaseHelper.PackMessage(request);
    }

    /// <summary>
    /// Number 12, a single int parameter.
    /// </summary>
    public static byte[] CreatePerformFactoryReset(int parameter)
    {
        var request = new PATesterGarraNorParameterRequest(MessageBaseHelper.CreateMessageBase((int)PATesterGarraNorMessageType.PerformFactoryReset, true))
        {
            Parameter = parameter
        };

        return MessageBaseHelper.PackMessage(request);
    }

    /// <summary>
    /// Number 13, the only builder taking a string, placed at key 2 of PerformPingRequest.
    /// </summary>
    public static byte[] CreatePing(string pingData)
    {
        var request = new PerformPingRequest(MessageBaseHelper.CreateMessageBase((int)PATesterGarraNorMessageType.Ping, true))
        {
            PingData = pingData
        };

        return MessageBaseHelper.PackMessage(request);
    }

    /// <summary>
    /// Number 14, a single int parameter.
    /// </summary>
    public static byte[] CreateSleep(int parameter)
    {
        var request = new PATesterGarraNorParameterRequest(MessageBaseHelper.CreateMessageBase((int)PATesterGarraNorMessageType.Sleep, true))
        {
            Parameter = parameter
        };

        return MessageBaseHelper.PackMessage(request);
    }
    #endregion
}
