/*
 * Response base carrying only an integer Status at key 2, without the StatusMessage that the card
 * responses add.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;
using global::TransferService.Core.Models;

#region Response

public class PATesterLantarioModMessageResponse : MessageBase
{
    public PATesterLantarioModMessageResponse()
    {
    }

    [MessagePackMember(2)]
    public int Status { get; set; }
}

#endregion
