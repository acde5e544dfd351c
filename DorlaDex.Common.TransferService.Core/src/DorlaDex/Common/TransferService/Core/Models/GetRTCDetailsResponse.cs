/*
 * RTC response adding three ints at keys 4 to 6 (ElapsedTime, CurrentTime and StartTime) after
 * Status and StatusMessage.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using MsgPack.Serialization;

#region Response

public class GetRTCDetailsResponse : PATesterGarraNorMessageResponse
{
    public GetRTCDetailsResponse()
    {
    }

    [MessagePackMember(4)]
    public int ElapsedTime { get; set; }

    [MessagePackMember(5)]
    public int CurrentTime { get; set; }

    [MessagePackMember(6)]
    public int StartTime { get; set; }
}

#endregion
