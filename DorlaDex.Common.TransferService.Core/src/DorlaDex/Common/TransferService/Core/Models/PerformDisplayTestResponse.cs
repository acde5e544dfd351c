/*
 * Display-test response adding the screen mode as an int at key 4 after Status and StatusMessage.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;
using TransferService.Core.Models;

#region Response
public class PerformDisplayTestResponse : PATesterGarraNorMessageResponse
{
    public PerformDisplayTestResponse()
    {
    }

    [MessagePackMember(4)]
    public int ScreenMode { get; set; }
}
#endregion
