namespace DorlaDex.Common.CoreData.Enum
{
    /// <summary>
    /// Status of a credentials reply: success, or the card refusing for now (blocked) or busy with
    /// another request; on either of those the host asks again later.
    /// </summary>
    public enum GarraNorStatus
    {
        Success = 0,
        Blocked = 1,
        Busy = 2
    }
}
