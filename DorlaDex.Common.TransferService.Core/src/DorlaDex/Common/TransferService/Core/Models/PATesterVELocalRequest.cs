/*
 * Request types for the display, keypad, SRAM, QSPI and NFC tests; each takes a prepared
 * MessageBase in its constructor and adds its own fields from MessagePack key 2 up.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;
using global::TransferService.Core.Models;

#region "request specific classes"
/// <summary>
/// Three ints at keys 2 to 4, filled by CreatePerformDisplayTest.
/// </summary>
public class PerformDisplayTestRequest : MessageBase
{
    public PerformDisplayTestRequest()
    {
    }

    public PerformDisplayTestRequest(MessageBase messageBase) : base(messageBase)
    {
    }

    [MessagePackMember(2)]
    public int ScreenMode { get; set; }

    [MessagePackMember(3)]
    public int AutoSwitchScreen { get; set; }

    [MessagePackMember(4)]
    public int SwitchScreenTimeMs { get; set; }
}

public class GetKeypadStatusRequest : MessageBase
{
    public GetKeypadStatusRequest()
    {
    }

    public GetKeypadStatusRequest(MessageBase messageBase) : base(messageBase)
    {
    }

    [MessagePackMember(2)]
    public int Mode { get; set; }
}

/// <summary>
/// Same FileId and Timeout layout as the QSPI request, so only the given MessageBase tells the two
/// apart.
/// </summary>
public class PATesterGarraNorSRAMTestRequest : MessageBase
{
    public PATesterGarraNorSRAMTestRequest()
    {
    }

    public PATesterGarraNorSRAMTestRequest(MessageBase messageBase) : base(messageBase)
    {
    }

    [MessagePackMember(2)]
    public int FileId { get; set; }

    [MessagePackMember(3)]
    public int Timeout { get; set; }
}

public class PATesterGarraNorQSPITestRequest : MessageBase
{
    public PATesterGarraNorQSPITestRequest()
    {
    }

    public PATesterGarraNorQSPITestRequest(MessageBase messageBase) : base(messageBase)
    {
    }

    [MessagePackMember(2)]
    public int FileId { get; set; }

    [MessagePackMember(3)]
    public int Timeout { get; set; }
}

/// <summary>
/// Same keys as the SRAM and QSPI requests, but key 2 holds Mode.
/// </summary>
public class PerformNFCTestRequest : MessageBase
{
    public PerformNFCTestRequest()
    {
    }

    public PerformNFCTestRequest(MessageBase messageBase) : base(messageBase)
    {
    }

    [MessagePackMember(2)]
    public int Mode { get; set; }

    [MessagePackMember(3)]
    public int Timeout { get; set; }
}
#endregion
