namespace TransferService.Core.Interfaces
{
    /// <summary>
    /// The delay values are in the units their names state: seconds for BRIRETODelaySecs and
    /// milliseconds for TXDelayMS.
    /// </summary>
    public interface IServiceConfig
    {
        string TerminalServiceEndpoint { get; set; }
        string TerminalActivateServiceEndpoint { get; set; }

        int BRIRETODelaySecs { get; set; }

        bool ConnectToFidoService { get; set; }

        int TXDelayMS { get; set; }

        bool SendGetTransactionStateMessageOnConnect { get; set; }
        
        bool SimulateFramingUDP { get; set; }

        /// <summary>
        /// When set, this replaces the negotiated MTU used for framing.
        /// </summary>
        int OverrideMTUSize { get; set; }
    }
}
