/*
 * Lists every message kind the virtual channel carries, almost all as Request/Reply pairs, with
 * Unknown as 0 and every later value numbered one more than the one before it. GetMessageFromType
 * switches on these values to pick the class it parses a message into.
 */
namespace TransferService.VirtualChannel.Models.Enum
{
    public enum MessageType
    {
        /// <summary>
        /// Explicitly 0; every value below takes its number from its position, so
        /// AvailableDevicesRequest is 1 and AvailableDevicesReply is 2.
        /// </summary>
        Unknown = 0,
        AvailableDevicesRequest,
        AvailableDevicesReply,
        ChangeBluetoothStateRequest,
        ChangeBluetoothStateReply,
        GetDeviceFromAddressRequest,
        GetDeviceFromAddressReply,
        GetCommandHistoryRequest,
        GetCommandHistoryReply,
        ChangePinRequest,
        ChangePinReply,
        CheckPacketsRequest,
        CheckPacketsReply,
        ConnectRequest,
        ConnectReply,
        DeviceConnectionEventRequest,
        DeviceConnectionEventReply,
        DeviceInfoRequest,
        DeviceInfoReply,
        DisconnectRequest,
        DisconnectReply,
        EnableMessagingRequest,
        EnableMessagingReply,
        GetBluetoothAdapterAddressRequest,
        GetBluetoothAdapterAddressReply,
        GetBluetoothStateRequest,
        GetBluetoothStateReply,
        GetConnectedDeviceInfoRequest,
        GetConnectedDeviceInfoReply,
        GetDevicesForServiceUUIDRequest,
        GetDevicesForServiceUUIDReply,
        GetPacketRequest,
        GetPacketReply,
        GetPairedDevicesRequest,
        GetPairedDevicesReply,
        GetRXMaxFrameSizeRequest,
        GetRXMaxFrameSizeReply,
        GetTXMaxFrameSizeRequest,
        GetTXMaxFrameSizeReply,
        IsBluetoothLowEnergySupportedRequest,
        IsBluetoothLowEnergySupportedReply,
        IsConnectedRequest,
        IsConnectedReply,
        IsDeviceConnectedRequest,
        IsDeviceConnectedReply,
        IsDeviceConnectingRequest,
        IsDeviceConnectingReply,
        IsScanningRequest,
        IsScanningReply,
        PingRequest,
        /// <summary>
        /// Ping's answer is PingResponse, not PingReply, so a search for names ending in Reply
        /// misses this pair.
        /// </summary>
        PingResponse,
        ResetAdapterStatusRequest,
        ResetAdapterStatusReply,
        StartScanRequest,
        StartScanReply,
        StopScanRequest,
        StopScanReply,
        SendCommandRequest,
        SendCommandReply,
        SendStatusRequest,
        SendStatusReply,
        ShowPairedDevicesRequest,
        ShowPairedDevicesReply,
        ShowWindowRequest,
        ShowWindowReply,
        UnpairDeviceRequest,
        UnpairDeviceReply,
        UpdateProgressNotificationRequest,
        UpdateProgressNotificationReply,
        /// <summary>
        /// BRIRETODeviceActivationReply is 70. Add new values only after it: putting one in the
        /// middle shifts the number of every later value, which breaks any side still using the old
        /// numbers when Type is written as a number.
        /// </summary>
        BRIRETODeviceActivationRequest,
        BRIRETODeviceActivationReply,

    }
}
