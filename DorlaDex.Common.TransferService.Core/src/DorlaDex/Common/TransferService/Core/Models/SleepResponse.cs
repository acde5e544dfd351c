/*
 * Sleep response adding an int Result at key 4 after Status and StatusMessage.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;

#region Response
public class SleepResponse : PATesterGarraNorMessageResponse
{
    public SleepResponse()
    {
    }

    [MessagePackMember(4)]
    public int Result { get; set; }
}
#endregion
