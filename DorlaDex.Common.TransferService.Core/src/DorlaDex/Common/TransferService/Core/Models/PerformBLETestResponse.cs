/*
 * BLE-test response adding an int Result at key 4 after Status and StatusMessage.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;
using TransferService.Core.Models;

#region Response

public class PerformBLETestResponse : PATesterGarraNorMessageResponse
{
    public PerformBLETestResponse()
    {
    }

    [MessagePackMember(4)]
    public int Result { get; set; }
}

#endregion
