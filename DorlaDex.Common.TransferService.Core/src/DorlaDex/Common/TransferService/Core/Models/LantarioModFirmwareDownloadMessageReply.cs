/*
 * Reports a status and a byte count for one named firmware file.
 */
namespace DorlaDex.Common.TransferService.Core.Models
{
    public class LantarioModFirmwareDownloadMessageReply
    {
        public string? Status { get; set; }
        public string? FileName { get; set; }
        public long BytesReceived { get; set; }
    }
}
