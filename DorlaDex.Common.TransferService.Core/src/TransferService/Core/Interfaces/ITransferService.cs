/*
 * Declares the transport contract the host uses to find devices, connect to them and exchange data
 * with them. A device is identified by a 64-bit address throughout, so the same ulong passes from
 * scanning and connecting into every send, status, info and disconnect call. Results arrive two
 * ways: awaited Tasks for requests, and events raised through the delegates declared here for
 * packets, status, JSON, APDU replies, packet errors and rejected relay sessions. Each delegate
 * takes a single args object, so handlers get all event data through that one parameter.
 */
namespace TransferService.Core.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Threading;
    using DorlaDex.Common.TransferService.Core.Enum;
    using DorlaDex.Common.TransferService.Core.Interfaces;
    using DorlaDex.Common.TransferService.Core.Models;

    public delegate void JsonNotificationHandler(JsonReceivedArgs e);
    public delegate void APDUNotificationHandler(APDUReceivedArgs e);
    /// <summary>
    /// Signals VMP has rejected/timed-out a BRIRETO relay session.
    /// </summary>
    public delegate void BRIRETORelayRejectedHandler(BRIRETORelayRejectedArgs e);

    public interface ITransferService
    {
        event DeviceNotificationHandler DeviceNotification; // Published when BLE connection status changes
        event PacketNotificationHandler PacketNotification; // Published when a complete packet is received
        event StatusNotificationHandler StatusNotification; // Published when a status is received
        event JsonNotificationHandler JsonNotification; // Published when a json response is received
        event APDUNotificationHandler APDUNotification; // Published when an APDU response is received
        event PacketErrorNotificationHandler PacketErrorNotification; // Published when a packet error occurs
        event BRIRETORelayRejectedHandler BRIRETORelayRejected; // Published when a BRIRETO relay session is rejected

        bool IsActive { get; set; }
        bool ForceCheckPackets { get; set; }
        bool WebServiceAvailable { get; set; }

        bool FIDO2TransactionStarted { get; set; }

        bool FIDO2AwaitingUserGesture { get; set; }

        // Get device
        IDevice GetDeviceFromAddress(ulong deviceAddress);
        DeviceInfo GetDeviceInfoFromAddress(ulong deviceAddress);

        // Adapter Functions
        Task<bool> IsAdapterSupported();
        Task<string> GetBluetoothAdapterAddress();
        void ResetAdapterStatus();
        Task<bool> GetAdapterStatus();
        Task EnableAdapter();
        Task DisableAdapter();
        void EnableMessaging(bool enable);

        // Comms Scanning
        bool IsScanning();
        Task<bool> StartScanning(bool clear = false);
        Task StopScanning();

        /// <summary>
        /// Each scan-control call names its caller, by an owner string for acquire and release and
        /// by a reason string for suppress, resume and restart, so an implementation can tell
        /// requesters apart.
        /// </summary>
        Task<bool> AcquireScan(string owner, bool clear = false);
        Task ReleaseScan(string owner);

        Task SuppressScan(string reason);
        Task ResumeScan(string reason);

        Task RestartScan(string reason);

        // Make a request to a Gatt Device to read the status register
        Task<byte[]> ReadDeviceStatusRegister(ulong deviceAddress);

        // Device Watcher, get already paired and connectible devices via windows
        bool IsWatching();
        Task StartWatcher(bool clear = false);
        Task StopWatcher();
        List<DeviceInfo> GetDeviceWatcherDevices();

        // Manage Device Connecting
        Task<bool> ConnectToDevice(ConnectionSettings connectionSettings);
        /// <summary>
        /// IsConnected and IsDeviceConnecting answer synchronously, while IsDeviceConnected and
        /// IsDevicePresent return Tasks, so callers must await those two.
        /// </summary>
        bool IsConnected(ulong deviceAddress);
        bool IsDeviceConnecting(ulong deviceAddress);
        Task<bool> IsDeviceConnected(ulong deviceAddress);
        Task<bool> IsDevicePresent(ulong deviceAddress);
        Task<DeviceInfo> GetConnectedDeviceInfo(ulong bluetoothAddress);
        Task<bool> UnpairDevice(ulong deviceAddress);
        bool DisconnectDevice(ulong deviceAddress);

        // Comms device scanning
        Task<List<DeviceInfo>> GetAvailableDevices(bool showPairedDevices);

        // Show paired terminals
        Task ShowPairedDevices(bool showPairedDevices);
        Task<List<DeviceInfo>> GetPairedDevices();

        // Comms type
        CommsType GetCommsType();
        CommsType GetAvailableDevicesCommsType();

        List<ushort> GetCommandHistory(ulong deviceAddress);

        // Max frame size
        int GetTXMaxFrameSize();
        int GetRXMaxFrameSize();

        // Get maintain connect state
        bool IsMaintainConnection(ulong deviceAddress);

        // Timer Methods
        Packet GetPacket(DeviceEndpointType endpointType, byte[] buffer, bool validCRC = true);
        /// <summary>
        /// This overload adds an explicit packetId; both overloads treat the buffer's CRC as valid
        /// unless validCRC is passed as false.
        /// </summary>
        Packet GetPacket(DeviceEndpointType endpointType, short packetId, byte[] buffer, bool validCRC = true);

        // Firmware Download
        void SendCommandFirmwareDownload(ulong deviceAddress, byte[] fileBuffer);
        /// <summary>
        /// Firmware can be sent from an in-memory buffer by a synchronous call or from a file name
        /// as a Task; GetFirmwareDownloadFileSize returns a double for a given device address.
        /// </summary>
        Task SendCommandFirmwareDownload(ulong deviceAddress, string fileName);
        double GetFirmwareDownloadFileSize(ulong deviceAddress);

        void RequestMissingFrameTest();

        // Used for general communication with a gatt device
        Task SendCommand(ulong deviceAddress, byte[] packet);
        /// <summary>
        /// Only this overload chooses the GATT service, Lantario or Fido; the other two send raw bytes
        /// or a Packet without naming one.
        /// </summary>
        Task SendCommand(ulong deviceAddress, GattServiceEndpointType gattServiceEndpointType, byte[] packet);
        Task SendCommand(ulong deviceAddress, Packet packet);

        // Common SendCommand for REST Api
        Task SendCommand<Y>(string command, RestApiType type);
        /// <summary>
        /// The REST overloads take a command string and no device address; their generic type
        /// parameters are supplied by the caller.
        /// </summary>
        Task SendCommand<X, Y>(X request, string command);

        // Used by the keyboard manager to send exception responses only to specified device
        Task SendStatus(ulong deviceAddress, byte[] buffer);

        // Get the device instances to that match the service UUID
        Task<List<DeviceInfo>> GetDevicesForServiceUUID();

        // Used to start and stop "transactions" for certain devices.
        void StartTransaction();
        /// <summary>
        /// StartTransaction and StopTransaction take no arguments, so they act on the service as a
        /// whole rather than on one device address.
        /// </summary>
        void StopTransaction();
    }
}
