/*
 * Describes one device as the service sees it: its identity and address, the packet lists for
 * outgoing and incoming data, a firmware file buffer, transaction id and command history tracking,
 * and the calls that send framed commands or status and disconnect.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Interfaces
{
    public interface IDevice
    {
        string DeviceId { get; }
        string DeviceName { get; }
        ulong DeviceAddress { get; }

        /// <summary>
        /// Both packet lists have setters, so a caller can replace a list whole instead of only
        /// adding to it.
        /// </summary>
        List<Packet> SendDataBuffer { get; set; }
        List<Packet> ReceiveDataBuffer { get; set; }
        byte[] FirmwareDownloadFileBuffer { get; set; }

        ushort GetLastTransactionId();
        void AppendCommandHistory(ushort deviceCommandType);
        List<ushort> GetCommandHistory();
        
        bool CommandInProgress();

        void SetLastTransactionId(ushort transactionId);
        
        bool IsConnected();

        /// <summary>
        /// The buffer is an already framed packet. The endpoint argument picks the Lantario or Fido
        /// GATT service.
        /// </summary>
        Task SendCommand(byte[] buffer, GattServiceEndpointType gattServiceEndpointType);
        Task SendStatus(byte[] buffer);

        void Disconnect();
    }
}
