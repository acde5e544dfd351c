/*
 * Lists installed firmware files with a status; FileList is null until it is set, not empty.
 */
using System.Collections.Generic;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class LantarioModFirmwareInstalledMessage
    {
        public string? Status { get; set; }
        public List<LantarioModFirmwareInstalledFile>? FileList { get; set; }
    }
}
