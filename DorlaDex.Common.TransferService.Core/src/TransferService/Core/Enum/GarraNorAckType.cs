/*
 * Acknowledgement codes that a GarraNor returns for a command, stored as int with values 0 to 6.
 * Zero is the only success value. Every other value tells the host to act before it goes on: retry
 * later, refresh its data, put the card through service checks, activate it, or reconnect after a
 * firmware restart. Callers that wait for a response need to treat the codes that promise none as
 * the end of that exchange.
 */
using System;

namespace TransferService.Core.Enum
{
    public enum GarraNorAckType : int
    {
        Acknowledge = 0,        //00 Command successfully processed. The expected response will be returned with 0000 Acknowledgment code.

        NotAcknowledged = 1,    //01 Command was not processed correctly. A response will NOT be returned.

        Busy = 2,               //02 GarraNor is processing a different request. A response will NOT be returned. 

        NeedUpdate = 3,         //03 Whitelist and bundle information is out of date. Call #106 GetSignedToken to refresh.

        ReturnForService = 4,   //04 Communications problem occurred. GarraNor must be serviced. Call #103 GetDiscoveryEndpointVersion. The gateway will reply with either:
                                //(01) The endpoint is not responding or is incorrect. Troubleshoot and retry after resolution.
                                //(02) The endpoint or port changed. Grab the new settings and retry the transaction.
                                //(03) A new GarraNor firmware image is available. Follow vendor terminal supervision instructions to obtain new firmware and load into GarraNor.Then call #105 LantarioScriptImageSave with new firmware to install. If previously connected, then reconnect.Otherwise, contact support.
                                //If this does not resolve the issue, call your card supplier and report.Store GarraNor for service return.

        NeedActivation = 5,     //05 Terminal has not been activated to acquirer. Follow acquirer's normal procedures to activate GarraNor and pass the device ref {8} to the acquirer as part of the activation process.

        NeedRestart = 6,        //06 GarraNor firmware image restart. A new GarraNor firmware image has been loaded. Disconnect and restart the connection process.

        Standby = 7,            //07 No transaction yet: the host polls the state again.

        Idle = 8,               //08 No transaction running: the host polls the state again.

        Ok = Acknowledge
    };
}
