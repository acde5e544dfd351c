/*
 * Holds one optional status string for a delete-config message.
 */
namespace DorlaDex.Common.TransferService.Core.Models
{
    public class LantarioModDeleteConfigMessage
    {
        public string? Status { get; set; }
    }
}
