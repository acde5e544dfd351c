/*
 * Remote host plus separate send and receive ports for data and for status. ServiceConfig carries
 * the same five values.
 */
namespace DorlaDex.Common.TransferService.Core.Models
{
    public class UDPConnectionSettings
    {
        public string RemoteHost { get; set; }
        public int SendDataPort { get; set; }
        public int ReceiveDataPort { get; set; }
        public int SendStatusPort { get; set; }
        public int ReceiveStatusPort { get; set; }

    }
}
