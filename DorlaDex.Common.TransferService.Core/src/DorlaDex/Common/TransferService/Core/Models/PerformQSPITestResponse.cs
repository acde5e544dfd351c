/*
 * QSPI-test response adding an int QSPIErrorMask at key 4 after the shared Status and
 * StatusMessage.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;
using TransferService.Core.Models;

#region Response

public class PerformQSPITestResponse : PATesterGarraNorMessageResponse
{
    public PerformQSPITestResponse()
    {
    }

    [MessagePackMember(4)]
    public int QSPIErrorMask { get; set; }
}

#endregion
