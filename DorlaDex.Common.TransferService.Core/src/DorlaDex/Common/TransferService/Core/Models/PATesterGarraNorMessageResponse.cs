/*
 * Base of the card's factory-test responses: after MessageBase it adds an integer Status and a
 * StatusMessage at MessagePack keys 2 and 3, so the responses here start their own fields at key
 * 4.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;
using global::TransferService.Core.Models;

#region Response

public class PATesterGarraNorMessageResponse : MessageBase
{
    public PATesterGarraNorMessageResponse()
    {
    }

    [MessagePackMember(2)]
    public int Status { get; set; }

    [MessagePackMember(3)]
    public string StatusMessage { get; set; }
}

/// <summary>
/// Identity details at keys 4 to 7.
/// </summary>
public class GetDeviceDetailsGarraNorResponse : PATesterGarraNorMessageResponse
{
    public GetDeviceDetailsGarraNorResponse()
    {
    }

    /// <summary>
    /// CpuId stays raw bytes, while the other identifiers are strings.
    /// </summary>
    [MessagePackMember(4)]
    public byte[] CpuId { get; set; }

    [MessagePackMember(5)]
    public string Id { get; set; }

    [MessagePackMember(6)]
    public string MacAddress { get; set; }

    [MessagePackMember(7)]
    public string PCCBId { get; set; }
}

/// <summary>
/// All seven readings, the flag-like ones included, are ints at keys 4 to 10.
/// </summary>
public class GetPowerDetailsGarraNorResponse : PATesterGarraNorMessageResponse
{
    public GetPowerDetailsGarraNorResponse()
    {
    }

    [MessagePackMember(4)]
    public int IsBatteryLow { get; set; }

    [MessagePackMember(5)]
    public int IsCharging { get; set; }

    [MessagePackMember(6)]
    public int IsPowerOn { get; set; }

    [MessagePackMember(7)]
    public int Ma { get; set; }

    [MessagePackMember(8)]
    public int Mv { get; set; }

    [MessagePackMember(9)]
    public int Okay { get; set; }

    [MessagePackMember(10)]
    public int Soc { get; set; }
}

#endregion
