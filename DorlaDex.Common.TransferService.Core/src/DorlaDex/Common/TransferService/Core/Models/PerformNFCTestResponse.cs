/*
 * NFC-test response adding an int Result at key 4 and NFCFirmwareVersion text at key 5.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;

#region Response

public class PerformNFCTestResponse : PATesterGarraNorMessageResponse
{
    public PerformNFCTestResponse()
    {
    }

    [MessagePackMember(4)]
    public int Result { get; set; }

    [MessagePackMember(5)]
    public string NFCFirmwareVersion { get; set; }
}

#endregion
