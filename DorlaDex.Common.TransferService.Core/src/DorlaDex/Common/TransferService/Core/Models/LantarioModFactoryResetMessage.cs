/*
 * Holds one optional status string for a factory-reset message.
 */
namespace DorlaDex.Common.TransferService.Core.Models
{
    public class LantarioModFactoryResetMessage
    {
        public string? Status { get; set; }
    }
}
