/*
 * Factory-reset response adding an int Result at key 4 after the shared Status and StatusMessage.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;
using TransferService.Core.Models;

#region Response
public class PerformFactoryResetResponse : PATesterGarraNorMessageResponse
{
    public PerformFactoryResetResponse()
    {
    }

    [MessagePackMember(4)]
    public int Result { get; set; }
}
#endregion
