/*
 * Pairs one installed firmware file name with its version string.
 */
namespace DorlaDex.Common.TransferService.Core.Models
{
    public class LantarioModFirmwareInstalledFile
    {
        public string? FileName { get; set; }
        public string? Version { get; set; }
    }
}
