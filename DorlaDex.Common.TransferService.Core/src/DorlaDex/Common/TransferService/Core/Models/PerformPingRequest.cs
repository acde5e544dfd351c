/*
 * Ping request adding the ping string at key 2 to a given MessageBase; CreatePing fills it.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;
using global::TransferService.Core.Models;

public class PerformPingRequest : MessageBase
{
    public PerformPingRequest()
    {
    }

    public PerformPingRequest(MessageBase messageBase) : base(messageBase)
    {
    }

    [MessagePackMember(2)]
    public string PingData { get; set; }
}
