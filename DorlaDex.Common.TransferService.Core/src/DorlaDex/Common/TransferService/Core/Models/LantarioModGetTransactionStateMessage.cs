/*
 * Holds the terminal id, state and voltage, all as strings, so the voltage is text.
 */
namespace DorlaDex.Common.TransferService.Core.Models
{
    public class LantarioModGetTransactionStateMessage
    {
        public string? TerminalId { get; set; }
        public string? State { get; set; }
        public string? Voltage { get; set; }
    }
}
