/*
 * Settings holder implementing IServiceConfig. It has a remote host with data and status ports for
 * each direction, two endpoint strings, a delay in seconds and one in milliseconds, an MTU
 * override and three switches. The host and port members match UDPConnectionSettings name for
 * name.
 */
using TransferService.Core.Interfaces;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class ServiceConfig : IServiceConfig
    {
        public string RemoteHost { get; set; }
        public int SendDataPort { get; set; }
        public int ReceiveDataPort { get; set; }
        public int SendStatusPort { get; set; }
        public int ReceiveStatusPort { get; set; }
        public string TerminalServiceEndpoint { get ; set; }
        public string TerminalActivateServiceEndpoint { get; set; }
        public int BRIRETODelaySecs { get; set; }
        public bool ConnectToFidoService { get; set; }
        public int TXDelayMS { get; set; }
        public int OverrideMTUSize { get; set; }
        public bool SendGetTransactionStateMessageOnConnect { get; set; }
        public bool SimulateFramingUDP { get; set; }
    }
}
