/*
 * Ping response returning a PingData string at key 4 after Status and StatusMessage.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;
using TransferService.Core.Models;

#region Response

public class PerformPingResponse : PATesterGarraNorMessageResponse
{
    public PerformPingResponse()
    {
    }

    [MessagePackMember(4)]
    public string PingData { get; set; }
}

#endregion
