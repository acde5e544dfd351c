/*
 * Request that adds one integer Parameter at MessagePack key 2 to a given MessageBase; most
 * single-argument builders in PATesterGarraNorMessage use it.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;
using global::TransferService.Core.Models;

public class PATesterGarraNorParameterRequest : MessageBase
{
    public PATesterGarraNorParameterRequest()
    {
    }

    public PATesterGarraNorParameterRequest(MessageBase messageBase) : base(messageBase)
    {
    }

    [MessagePackMember(2)]
    public int Parameter { get; set; }
}
