/*
 * Turns a JSON message text into the message class that its Type field names, and holds a channel
 * name constant and one shared context id. GetMessageFromType parses the text as
 * VirtualChannelMessageBase to read Type, switches on it, and parses the same text again as the
 * matching subclass. The caller gets back a base-typed reference whose runtime type follows Type.
 * The switch must stay in step with MessageType: each enum value except Unknown has one case here,
 * which parses into the class of the same name.
 */
using Newtonsoft.Json;
using TransferService.VirtualChannel.Models.Enum;

namespace TransferService.VirtualChannel.Models.Models
{
    /// <summary>
    /// Static, so it has no instances and its members are reached through the class name;
    /// MessageContextId is therefore one value for the whole process rather than one per message.
    /// </summary>
    public static class VirtualChannelMessageBaseHelper
    {
        /// <summary>
        /// Compile-time constant: C# copies a const's value into every assembly that reads it when
        /// that assembly is built, so if this text changes, every project using it must be rebuilt
        /// or it keeps the old name.
        /// </summary>
        public const string ChannelName = "VgSerVC";
        /// <summary>
        /// Plain static auto-property, 0 until something sets it. Nothing in this file reads or
        /// writes it, and GetMessageFromType does not copy it into the messages it builds, so its
        /// meaning comes from the code that sets and reads it.
        /// </summary>
        public static int MessageContextId { get; set; }

        /// <summary>
        /// Reads the JSON twice: once as the base type to learn its Type, then again as the
        /// concrete class that matches that Type. Any Type with no case below comes back as a plain
        /// VirtualChannelMessageBase. That covers Unknown and a missing Type field (which reads as
        /// 0, so Unknown). Callers that cast the result must allow for this. A null string makes
        /// JsonConvert throw. JSON text of "null" yields a null messageBase, and
        /// reading its Type then throws.
        /// </summary>
        public static VirtualChannelMessageBase GetMessageFromType(string jsonString)
        {
            // First pass: only the base class's members matter here, chiefly Type; fields that
            // belong to a subclass are not needed yet. Malformed JSON throws from this call before
            // the switch runs, and this method catches nothing, so the exception reaches the
            // caller.
            var messageBase = JsonConvert.DeserializeObject<VirtualChannelMessageBase>(jsonString);
            // A second, separate base-type object kept as the fallback result. The switch has no
            // default branch, so for Unknown this value is what gets returned; if it started as
            // null instead, such messages would come back as null and callers reading Type on the
            // result would throw.
            var vcMessage = JsonConvert.DeserializeObject<VirtualChannelMessageBase>(jsonString);
            // Dispatch on the parsed Type. Example: text whose Type reads as
            // ChangeBluetoothStateRequest (value 3 in MessageType) matches the case that parses it
            // a third time as ChangeBluetoothStateRequest, so the caller gets that subclass with
            // its own fields filled from the same text.
            switch (messageBase.Type)
            {
                // The cases are not in enum order, which is harmless: each label is a distinct
                // constant and C# rejects a duplicate label at compile time, so order never
                // changes which branch runs. A new MessageType value needs its own case here;
                // without one it falls through to the base-type fallback above.
                case MessageType.AvailableDevicesRequest:
                    // Each case parses the whole string again into its own class. If the text is
                    // valid JSON but a field does not fit the subclass's member type, this call
                    // throws, even though both base-type passes above succeeded.
                    vcMessage = JsonConvert.DeserializeObject<AvailableDevicesRequest>(jsonString); break;
                case MessageType.AvailableDevicesReply:
                    vcMessage = JsonConvert.DeserializeObject<AvailableDevicesReply>(jsonString); break;
                case MessageType.ChangeBluetoothStateRequest:
                    vcMessage = JsonConvert.DeserializeObject<ChangeBluetoothStateRequest>(jsonString); break;
                case MessageType.ChangeBluetoothStateReply:
                    vcMessage = JsonConvert.DeserializeObject<ChangeBluetoothStateReply>(jsonString); break;
                case MessageType.GetDeviceFromAddressRequest:
                    vcMessage = JsonConvert.DeserializeObject<GetDeviceFromAddressRequest>(jsonString); break;
                case MessageType.GetDeviceFromAddressReply:
                    vcMessage = JsonConvert.DeserializeObject<GetDeviceFromAddressReply>(jsonString); break;
                case MessageType.GetCommandHistoryRequest:
                    vcMessage = JsonConvert.DeserializeObject<GetCommandHistoryRequest>(jsonString); break;
                case MessageType.GetCommandHistoryReply:
                    vcMessage = JsonConvert.DeserializeObject<GetCommandHistoryReply>(jsonString); break;
                case MessageType.UnpairDeviceRequest:
                    vcMessage = JsonConvert.DeserializeObject<UnpairDeviceRequest>(jsonString); break;
                case MessageType.UnpairDeviceReply:
                    vcMessage = JsonConvert.DeserializeObject<UnpairDeviceReply>(jsonString); break;
                case MessageType.UpdateProgressNotificationRequest:
                    vcMessage = JsonConvert.DeserializeObject<UpdateProgressNotificationRequest>(jsonString); break;
                case MessageType.UpdateProgressNotificationReply:
                    vcMessage = JsonConvert.DeserializeObject<UpdateProgressNotificationReply>(jsonString); break;
                case MessageType.DeviceConnectionEventRequest:
                    vcMessage = JsonConvert.DeserializeObject<DeviceConnectionEventRequest>(jsonString); break;
                case MessageType.DeviceConnectionEventReply:
                    vcMessage = JsonConvert.DeserializeObject<DeviceConnectionEventReply>(jsonString); break;
                case MessageType.DeviceInfoRequest:
                    vcMessage = JsonConvert.DeserializeObject<DeviceInfoRequest>(jsonString); break;
                case MessageType.DeviceInfoReply:
                    vcMessage = JsonConvert.DeserializeObject<DeviceInfoReply>(jsonString); break;
                case MessageType.ShowWindowRequest:
                    vcMessage = JsonConvert.DeserializeObject<ShowWindowRequest>(jsonString); break;
                case MessageType.ShowWindowReply:
                    vcMessage = JsonConvert.DeserializeObject<ShowWindowReply>(jsonString); break;
                case MessageType.ChangePinRequest:
                    vcMessage = JsonConvert.DeserializeObject<ChangePinRequest>(jsonString); break;
                case MessageType.ChangePinReply:
                    vcMessage = JsonConvert.DeserializeObject<ChangePinReply>(jsonString); break;
                case MessageType.CheckPacketsRequest:
                    vcMessage = JsonConvert.DeserializeObject<CheckPacketsRequest>(jsonString); break;
                case MessageType.CheckPacketsReply:
                    vcMessage = JsonConvert.DeserializeObject<CheckPacketsReply>(jsonString); break;
                case MessageType.ConnectRequest:
                    vcMessage = JsonConvert.DeserializeObject<ConnectRequest>(jsonString); break;
                case MessageType.ConnectReply:
                    vcMessage = JsonConvert.DeserializeObject<ConnectReply>(jsonString); break;
                case MessageType.DisconnectRequest:
                    vcMessage = JsonConvert.DeserializeObject<DisconnectRequest>(jsonString); break;
                case MessageType.DisconnectReply:
                    vcMessage = JsonConvert.DeserializeObject<DisconnectReply>(jsonString); break;
                case MessageType.EnableMessagingRequest:
                    vcMessage = JsonConvert.DeserializeObject<EnableMessagingRequest>(jsonString); break;
                case MessageType.EnableMessagingReply:
                    vcMessage = JsonConvert.DeserializeObject<EnableMessagingReply>(jsonString); break;
                case MessageType.GetBluetoothAdapterAddressRequest:
                    vcMessage = JsonConvert.DeserializeObject<GetBluetoothAdapterAddressRequest>(jsonString); break;
                case MessageType.GetBluetoothAdapterAddressReply:
                    vcMessage = JsonConvert.DeserializeObject<GetBluetoothAdapterAddressReply>(jsonString); break;
                case MessageType.GetBluetoothStateRequest:
                    vcMessage = JsonConvert.DeserializeObject<GetBluetoothStateRequest>(jsonString); break;
                case MessageType.GetBluetoothStateReply:
                    vcMessage = JsonConvert.DeserializeObject<GetBluetoothStateReply>(jsonString); break;
                case MessageType.GetConnectedDeviceInfoRequest:
                    vcMessage = JsonConvert.DeserializeObject<GetConnectedDeviceInfoRequest>(jsonString); break;
                case MessageType.GetConnectedDeviceInfoReply:
                    vcMessage = JsonConvert.DeserializeObject<GetConnectedDeviceInfoReply>(jsonString); break;
                case MessageType.GetDevicesForServiceUUIDRequest:
                    vcMessage = JsonConvert.DeserializeObject<GetDevicesForServiceUUIDRequest>(jsonString); break;
                case MessageType.GetDevicesForServiceUUIDReply:
                    vcMessage = JsonConvert.DeserializeObject<GetDevicesForServiceUUIDReply>(jsonString); break;
                case MessageType.GetPacketRequest:
                    vcMessage = JsonConvert.DeserializeObject<GetPacketRequest>(jsonString); break;
                case MessageType.GetPacketReply:
                    vcMessage = JsonConvert.DeserializeObject<GetPacketReply>(jsonString); break;
                case MessageType.GetPairedDevicesRequest:
                    vcMessage = JsonConvert.DeserializeObject<GetPairedDevicesRequest>(jsonString); break;
                case MessageType.GetPairedDevicesReply:
                    vcMessage = JsonConvert.DeserializeObject<GetPairedDevicesReply>(jsonString); break;
                case MessageType.GetRXMaxFrameSizeRequest:
                    vcMessage = JsonConvert.DeserializeObject<GetRXMaxFrameSizeRequest>(jsonString); break;
                case MessageType.GetRXMaxFrameSizeReply:
                    vcMessage = JsonConvert.DeserializeObject<GetRXMaxFrameSizeReply>(jsonString); break;
                case MessageType.GetTXMaxFrameSizeRequest:
                    vcMessage = JsonConvert.DeserializeObject<GetTXMaxFrameSizeRequest>(jsonString); break;
                case MessageType.GetTXMaxFrameSizeReply:
                    vcMessage = JsonConvert.DeserializeObject<GetTXMaxFrameSizeReply>(jsonString); break;
                case MessageType.IsBluetoothLowEnergySupportedRequest:
                    vcMessage = JsonConvert.DeserializeObject<IsBluetoothLowEnergySupportedRequest>(jsonString); break;
                case MessageType.IsBluetoothLowEnergySupportedReply:
                    vcMessage = JsonConvert.DeserializeObject<IsBluetoothLowEnergySupportedReply>(jsonString); break;
                case MessageType.IsConnectedRequest:
                    vcMessage = JsonConvert.DeserializeObject<IsConnectedRequest>(jsonString); break;
                case MessageType.IsConnectedReply:
                    vcMessage = JsonConvert.DeserializeObject<IsConnectedReply>(jsonString); break;
                case MessageType.IsDeviceConnectedRequest:
                    vcMessage = JsonConvert.DeserializeObject<IsDeviceConnectedRequest>(jsonString); break;
                case MessageType.IsDeviceConnectedReply:
                    vcMessage = JsonConvert.DeserializeObject<IsDeviceConnectedReply>(jsonString); break;
                case MessageType.IsDeviceConnectingRequest:
                    vcMessage = JsonConvert.DeserializeObject<IsDeviceConnectingRequest>(jsonString); break;
                case MessageType.IsDeviceConnectingReply:
                    vcMessage = JsonConvert.DeserializeObject<IsDeviceConnectingReply>(jsonString); break;
                case MessageType.IsScanningRequest:
                    vcMessage = JsonConvert.DeserializeObject<IsScanningRequest>(jsonString); break;
                case MessageType.IsScanningReply:
                    vcMessage = JsonConvert.DeserializeObject<IsScanningReply>(jsonString); break;
                case MessageType.PingRequest:
                    vcMessage = JsonConvert.DeserializeObject<PingRequest>(jsonString); break;
                case MessageType.PingResponse:
                    vcMessage = JsonConvert.DeserializeObject<PingResponse>(jsonString); break;
                case MessageType.ResetAdapterStatusRequest:
                    vcMessage = JsonConvert.DeserializeObject<ResetAdapterStatusRequest>(jsonString); break;
                case MessageType.ResetAdapterStatusReply:
                    vcMessage = JsonConvert.DeserializeObject<ResetAdapterStatusReply>(jsonString); break;
                case MessageType.StartScanRequest:
                    vcMessage = JsonConvert.DeserializeObject<StartScanRequest>(jsonString); break;
                case MessageType.StartScanReply:
                    vcMessage = JsonConvert.DeserializeObject<StartScanReply>(jsonString); break;
                case MessageType.StopScanRequest:
                    vcMessage = JsonConvert.DeserializeObject<StopScanRequest>(jsonString); break;
                case MessageType.StopScanReply:
                    vcMessage = JsonConvert.DeserializeObject<StopScanReply>(jsonString); break;
                case MessageType.SendCommandRequest:
                    vcMessage = JsonConvert.DeserializeObject<SendCommandRequest>(jsonString); break;
                case MessageType.SendCommandReply:
                    vcMessage = JsonConvert.DeserializeObject<SendCommandReply>(jsonString); break;
                case MessageType.SendStatusRequest:
                    vcMessage = JsonConvert.DeserializeObject<SendStatusRequest>(jsonString); break;
                case MessageType.SendStatusReply:
                    vcMessage = JsonConvert.DeserializeObject<SendStatusReply>(jsonString); break;
                case MessageType.ShowPairedDevicesRequest:
                    vcMessage = JsonConvert.DeserializeObject<ShowPairedDevicesRequest>(jsonString); break;
                case MessageType.ShowPairedDevicesReply:
                    vcMessage = JsonConvert.DeserializeObject<ShowPairedDevicesReply>(jsonString); break;
                // Last pair in MessageType; a value added after BRIRETODeviceActivationReply in
                // the enum needs its case added to this switch as well, in any position.
                case MessageType.BRIRETODeviceActivationRequest:
                    vcMessage = JsonConvert.DeserializeObject<BRIRETODeviceActivationRequest>(jsonString); break;
                case MessageType.BRIRETODeviceActivationReply:
                    vcMessage = JsonConvert.DeserializeObject<BRIRETODeviceActivationReply>(jsonString); break;
            }

            // The declared type is always VirtualChannelMessageBase, so callers reach subclass
            // members by testing the runtime type, for example with a C# pattern such as is
            // ConnectReply. For every Type except Unknown the runtime type is the class of the
            // same name; for Unknown it is the base class itself.
            return vcMessage;
        }
    }
}
