/*
 * Beep-test response adding an int BeepPeriodMS at key 4 after the shared Status and
 * StatusMessage.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;
using TransferService.Core.Models;

#region Response
public class PerformBeepTestResponse : PATesterGarraNorMessageResponse
{
    public PerformBeepTestResponse()
    {
    }

    [MessagePackMember(4)]
    public int BeepPeriodMS { get; set; }
}
#endregion
