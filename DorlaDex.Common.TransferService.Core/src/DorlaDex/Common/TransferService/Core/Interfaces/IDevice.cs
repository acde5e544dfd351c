/*
 * Contract for one connected card reader as the service sees it: identity (id, name and a 64-bit
 * address), status flags, a list of outgoing Packets and one of incoming Packets, and a byte
 * buffer for a file being received. Callers store and read back the current transaction id, keep a
 * list of ushort command types, send bytes asynchronously, and get data the reader pushes on its
 * own through the DeviceNotification event.
 */
using TransferService.Core.Interfaces;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Interfaces
{
    /// <summary>
    /// Represents a connected card reader
    /// </summary>
    public interface IDevice 
    {
        /// <summary>
        /// Occurs when [device notification] is received from the card reader
        /// </summary>
        event DeviceNotificationHandler DeviceNotification;

        /// <summary>
        /// Gets the card reader identifier within the GATT device.
        /// </summary>
        string DeviceId { get; }

        string DeviceName { get; }

        ulong DeviceAddress { get; }

        bool WebServiceAvailable { get; set; }

        /// <summary>
        /// Any caller can set this flag, and the interface does not tie it to StartTransaction or
        /// StopTransaction, so each implementation decides whether those calls update it.
        /// </summary>
        bool FIDO2TransactionStarted { get; set; }

        bool FIDO2AwaitingUserGesture { get; set; }

        /// <summary>
        /// Gets or sets the data to be transferred to the PC
        /// Data will be queued by the card reader until the transfer can take place
        /// </summary>
        List<Packet> SendDataBuffer { get; set; }

        /// <summary>
        /// Gets or sets the data received from the PC which the card reader will need to respond to
        /// </summary>
        List<Packet> ReceiveDataBuffer { get; set; }
        
        /// <summary>
        /// Gets or sets the file data if the GATT device is receiving a file
        /// </summary>
        byte[] FirmwareDownloadFileBuffer { get; set; }

        /// <summary>
        /// Checks if the last response should contain data to return to the calling service via the COM interface
        /// </summary>
        bool LastResponseContainsData { get; set; }

        /// <summary>
        /// Gets the last API transaction identifier.
        /// </summary>
        ushort GetLastTransactionId();

        /// <summary>
        /// Adds one ushort command type to the history that GetCommandHistory returns.
        /// </summary>
        void AppendCommandHistory(ushort deviceCommandType);

        List<ushort> GetCommandHistory();

        bool CommandInProgress();

        /// <summary>
        /// Paired with GetLastTransactionId: a value stored here is the one a later read returns.
        /// </summary>
        void SetLastTransactionId(ushort transactionId);

        bool IsConnected();

        /// <summary>
        /// Unlike SendStatus, a command names the GATT endpoint it goes to; both sends are
        /// asynchronous.
        /// </summary>
        Task SendCommand(byte[] buffer, GattServiceEndpointType gattServiceEndpointType);

        Task SendStatus(byte[] buffer);

        /// <summary>
        /// Disconnects this card reader from the host PC.
        /// </summary>
        /// <returns>If the card reader successfully closed the connection</returns>
        bool Disconnect();

        /// <summary>
        /// Takes no arguments and returns nothing, as does StopTransaction, so neither reports a
        /// result to the caller.
        /// </summary>
        void StartTransaction();

        void StopTransaction();
    }
}
