/*
 * Describes one firmware chunk: ByteLength bytes of FirmwareData starting at ByteOffset within a
 * file of TotalSize bytes.
 */
namespace DorlaDex.Common.TransferService.Core.Models
{
    public class LantarioModFirmwareDownloadMessage
    {
        public string? FileName { get; set; }
        public long TotalSize { get; set; }
        public long ByteOffset { get; set; }
        public long ByteLength { get; set; }
        public byte[]? FirmwareData { get; set; }
    }
}
