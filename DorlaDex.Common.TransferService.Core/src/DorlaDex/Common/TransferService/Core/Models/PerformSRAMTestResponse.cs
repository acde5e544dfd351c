/*
 * SRAM-test response adding an int SPIErrorMask at key 4 after the shared Status and
 * StatusMessage.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;
using TransferService.Core.Models;

#region Response

public class PerformSRAMTestResponse : PATesterGarraNorMessageResponse
{
    public PerformSRAMTestResponse()
    {
    }

    [MessagePackMember(4)]
    public int SPIErrorMask { get; set; }
}

#endregion
