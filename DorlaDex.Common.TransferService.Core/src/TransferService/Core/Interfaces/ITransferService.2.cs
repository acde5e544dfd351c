/*
 * Sets out what an app uses to reach devices: adapter control, scanning and watching for devices,
 * connecting, sending commands and status, and firmware download. Devices are keyed by a ulong
 * address throughout, and results come back through four events whose handler types are declared
 * alongside. GetCommsType reports which transport an implementation uses.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Interfaces;
using DorlaDex.Common.TransferService.Core.Models;

namespace TransferService.Core.Interfaces
{
    public interface ITransferService
    {
        event DeviceNotificationHandler DeviceNotification;
        event PacketNotificationHandler PacketNotification;
        event StatusNotificationHandler StatusNotification;
        event PacketErrorNotificationHandler PacketErrorNotification;

        bool IsActive { get; set; }

        IDevice GetDeviceFromAddress(ulong deviceAddress);
        DeviceInfo GetDeviceInfoFromAddress(ulong deviceAddress);
        
        Task<bool> IsBluetoothLowEnergySupported();
                
        Task<string> GetBluetoothAdapterAddress();
        
        void ResetAdapterStatus();
        Task<bool> GetAdapterStatus();
        Task EnableAdapter();
        Task DisableAdapter();

        void EnableMessaging(bool enable);

        bool IsScanning();
        Task StartScanning(bool clear = false);
        Task StopScanning();

        bool IsWatching();
        Task StartWatcher(bool clear = false);
        Task StopWatcher();

        List<DeviceInfo> GetDeviceWatcherDevices();

        /// <summary>
        /// The three overloads share the wait limit in seconds, the reconnect flag, the
        /// cancellation token and failOnSkipScan, which defaults to false. They differ only in how
        /// the target is reached: by address alone, with UDP settings, or with an IP string.
        /// </summary>
        Task<bool> ConnectToDevice(ulong deviceAddress, int maxWaitTimeSeconds, bool reconnect, CancellationToken cancellationToken, bool failOnSkipScan = false);
        Task<bool> ConnectToDevice(ulong deviceAddress, UDPConnectionSettings udpConnectionSettings, int maxWaitTimeSeconds, bool reconnect, CancellationToken cancellationToken, bool failOnSkipScan = false);        
        Task<bool> ConnectToDevice(ulong deviceAddress, string ipAddress, int maxWaitTimeSeconds, bool reconnect, CancellationToken cancellationToken, bool failOnSkipScan = false);

        /// <summary>
        /// IsConnected answers synchronously while IsDeviceConnected must be awaited; both take the
        /// same device address.
        /// </summary>
        bool IsConnected(ulong deviceAddress);
        bool IsDeviceConnecting(ulong deviceAddress);
        Task<bool> IsDeviceConnected(ulong deviceAddress);
        Task<DeviceInfo> GetConnectedDeviceInfo(ulong bluetoothAddress);

        Task<bool> UnpairDevice(ulong deviceAddress);
        void DisconnectDevice(ulong deviceAddress);

        Task<List<DeviceInfo>> GetAvailableDevices(bool showPairedDevices);

        Task ShowPairedDevices(bool showPairedDevices);
        Task<List<DeviceInfo>> GetPairedDevices();

        CommsType GetCommsType();

        List<ushort> GetCommandHistory(ulong deviceAddress);

        int GetTXMaxFrameSize();
        int GetRXMaxFrameSize();

        bool IsMaintainConnection(ulong deviceAddress);
        
        /// <summary>
        /// Both overloads return a Packet for an endpoint from raw bytes, and validCRC defaults to
        /// true. The second also takes an explicit signed 16-bit packet id.
        /// </summary>
        Packet GetPacket(DeviceEndpointType endpointType, byte[] buffer, bool validCRC = true);
        Packet GetPacket(DeviceEndpointType endpointType, short packetId, byte[] buffer, bool validCRC = true);

        void SendCommandFirmwareDownload(ulong deviceAddress, byte[] fileBuffer);

        double GetFirmwareDownloadFileSize(ulong deviceAddress);

        void RequestMissingFrameTest();

        /// <summary>
        /// The overloads take a raw byte array, a raw array plus an explicit choice of the Lantario
        /// or Fido GATT service, or a ready Packet.
        /// </summary>
        Task SendCommand(ulong deviceAddress, byte[] packet);
        Task SendCommand(ulong deviceAddress, GattServiceEndpointType gattServiceEndpointType, byte[] packet);
        Task SendCommand(ulong deviceAddress, Packet packet);

        Task SendStatus(ulong deviceAddress, byte[] buffer);

        // Discover devices based an Service UUID (Windows specific)
        Task<List<DeviceInfo>> GetDevicesForServiceUUID();
    }
}
