/*
 * Tamper response adding an int TamperSR at key 4 after Status and StatusMessage.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;

#region Response
public class GetTamperStatusResponse : PATesterGarraNorMessageResponse
{
    public GetTamperStatusResponse()
    {
    }

    [MessagePackMember(4)]
    public int TamperSR { get; set; }
}
#endregion
