/*
 * Keypad response adding an int KeyPressedMask at key 4 after Status and StatusMessage.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;

#region Response

public class GetKeypadStatusResponse : PATesterGarraNorMessageResponse
{
    public GetKeypadStatusResponse()
    {
    }

    [MessagePackMember(4)]
    public int KeyPressedMask { get; set; }
}

#endregion
