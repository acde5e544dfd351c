namespace DorlaDex.Common.TransferService.Core.Enum
{
    /// <summary>
    /// Numbering starts at 1, so a default-initialised value of 0 matches no member.
    /// </summary>
    public enum PacketStatusType
    {
        Acknowledge = 1,                    //suitable for acknowledge responses
        Incomplete,					        //suitable for intermediate data chunks
        Complete,						    //suitable for final data chunk
        ErrorChecksum,				        //suitable for checksum errors
        /// <summary>
        /// Used when a sequence arrives without its first frame.
        /// </summary>
        ErrorNoStartFrame,                  //suitable for error when first frame for sequence
    }
}
