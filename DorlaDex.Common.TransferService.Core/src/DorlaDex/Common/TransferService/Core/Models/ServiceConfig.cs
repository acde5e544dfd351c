/*
 * Holds the service settings behind IServiceConfig as plain auto-properties with no defaults or
 * checks, so an unset string stays null and an unset number stays zero. It adds the UDP host and
 * four port numbers that the interface does not declare, and these match the fields of
 * UDPConnectionSettings.
 */
using TransferService.Core.Interfaces;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class ServiceConfig : IServiceConfig
    {
        public string TerminalServiceEndpoint { get; set; }
        public string TerminalActivateServiceEndpoint { get; set; }
        public int BRIRETODelaySecs { get; set; }
        public bool ConnectToFidoService { get; set; }
        public int TXDelayMS { get; set; }
        public bool SendGetTransactionStateMessageOnConnect { get; set; }
        public bool SimulateFramingUDP { get; set; }

        // UDP connection settings - only used when SimulateFramingUDP is true
        public string RemoteHost { get; set; }
        public int SendDataPort { get; set; }
        public int ReceiveDataPort { get; set; }
        public int SendStatusPort { get; set; }
        public int ReceiveStatusPort { get; set; }

        public int OverrideMTUSize { get; set; }
    }
}
