/*
 * Groups the UDP remote host with separate send and receive ports for data and for status, four
 * ports in all.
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
