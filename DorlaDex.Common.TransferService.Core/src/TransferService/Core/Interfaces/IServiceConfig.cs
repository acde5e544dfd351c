/*
 * Declares the service settings that other code reads: two web endpoints, two timing values, and
 * flags for the FIDO service, a transaction-state query on connect, and simulated UDP framing. The
 * UDP host and ports exist only on ServiceConfig.
 */
namespace TransferService.Core.Interfaces
{
    public interface IServiceConfig
    {
        string TerminalServiceEndpoint { get; set; }
        string TerminalActivateServiceEndpoint { get; set; }

        // Should not really be here... this is for CoreCrypt
        int BRIRETODelaySecs { get; set; }

        // Should not really be here... this is for DiscoveryEndpoint
        bool ConnectToFidoService { get; set; }

        int TXDelayMS { get; set; }
        bool SendGetTransactionStateMessageOnConnect { get; set; }

        // UDP framing simulation for BLE framing reduction testing
        bool SimulateFramingUDP { get; set; }
        int OverrideMTUSize { get; set; }
    }
}
