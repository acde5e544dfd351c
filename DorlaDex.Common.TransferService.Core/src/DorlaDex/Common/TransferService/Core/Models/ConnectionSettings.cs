/*
 * What a caller asks of a connect: the device address (and reader name or IP address where the
 * transport uses one), how long to wait, whether to reconnect after a drop, and a token to cancel.
 */
namespace DorlaDex.Common.TransferService.Core.Models
{
    public class ConnectionSettings
    {
        public ulong deviceAddress { get; set; }
        public string readerName { get; set; }
        public string ipAddress { get; set; }
        public int maxWaitTimeSeconds { get; set; }
        public bool reconnect { get; set; }
        public bool failOnSkipScan { get; set; }
        public CancellationToken cancellationToken { get; set; }
    }
}
