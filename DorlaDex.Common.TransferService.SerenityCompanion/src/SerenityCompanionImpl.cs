/*
 * Exposes each companion operation as one async method that builds a request object and sends it
 * under a fixed action name, falling back to an HTTP POST on a matching path under the API
 * endpoint. Nearly every method goes through the private SendAsync, which asks the shared
 * DevicePipeClient first and posts over HTTP only when the pipe returns null. Ping,
 * ReportUserActivity and IsDevicePresent take their own routes: Ping falls back to an HTTP GET,
 * ReportUserActivity has no HTTP path, and IsDevicePresent never tries the pipe. In every method
 * the pipe action equals the path text after the serenity/ prefix, so the two transports always
 * name the same operation.
 */
using System.Threading.Tasks;
using SerenityCompanion.Models.Models;
using TransferService.VirtualChannel.Models.Models;
using GetDeviceFromAddressReply = SerenityCompanion.Models.Models.GetDeviceFromAddressReply;
using DorlaDex.Common.Utilities;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;
using Cfg = DorlaDex.Common.TransferService.SerenityCompanion.Consts.DataTransmission;

namespace DorlaDex.Common.TransferService.SerenityCompanion
{
    /// <summary>
    /// Holds no per-call state beyond the endpoint and the two transport objects made in the
    /// constructor. Each instance has its own DevicePipeClient, so two instances keep separate
    /// gates, pipes and backoff timers.
    /// </summary>
    public class SerenityCompanionImpl
    {
        protected ILogger Logger;

        private HttpUtils httpUtils;
        private DevicePipeClient devicePipe;
        /// <summary>
        /// Base URI prefixed by plain string concatenation to every request path. The paths carry
        /// no leading slash, so this value needs its own trailing one to form a valid URL.
        /// </summary>
        private string ApiEndpoint;

        public SerenityCompanionImpl(ILogger logger)
        {
            Logger = logger;
            httpUtils = new HttpUtils(Logger);
            // The pipe client only stores the logger here; no connection is opened until its first
            // SendAsync.
            devicePipe = new DevicePipeClient(Logger);
            // Applies the configured base URI and HTTP timeout before any call can be made.
            SetApiEndpoint(Cfg.SerenityCompanionBaseUri, Cfg.HttpClientTimeoutSeconds);
        }

        /// <summary>
        /// Companion calls go to the companion device pipe first; when the pipe
        /// yields no reply the request is posted over HTTP instead.
        /// </summary>
        private async Task<TReply> SendAsync<TRequest, TReply>(string action, TRequest request, string requestUri) where TReply : class
        {
            // Null here covers every pipe outcome that yields nothing: refusal, backoff, connect
            // or I/O failure, a companion error reply, or an ok reply without a body.
            TReply reply = await devicePipe.SendAsync<TRequest, TReply>(action, request);
            // The class constraint makes null the single fallback signal. A pipe reply that is not
            // null is returned without touching HTTP.
            if (reply != null) return reply;
            // The same request object is posted to the endpoint plus path, and whatever HttpPost
            // returns is passed back unchanged.
            return await httpUtils.HttpPost<TRequest, TReply>(request, ApiEndpoint + requestUri);
        }

        /// <summary>
        /// Affects later HTTP calls only; the pipe path uses neither value. The default of -1.0 is
        /// handed to HttpUtils.SetTimeout as is.
        /// </summary>
        public void SetApiEndpoint(string apiEndpoint, double timeoutSeconds = -1.0)
        {
            ApiEndpoint = apiEndpoint;
            httpUtils.SetTimeout(timeoutSeconds);
        }

        /// <summary>
        /// Reachability probe. Tries the pipe first, then an HTTP GET.
        /// </summary>
        public async Task<PingResponse> Ping()
        {
            const string requestUri = "serenity/ping";
            // Not routed through the private SendAsync because its HTTP fallback is a bodiless GET
            // rather than a POST; the pipe still receives an empty BaseRequest under the action
            // ping.
            PingResponse reply = await devicePipe.SendAsync<BaseRequest, PingResponse>("ping", new BaseRequest());
            // The GET is attempted only when the pipe gave no reply, so a reachable pipe answers
            // the probe on its own.
            if (reply == null) reply = await httpUtils.HttpGet<PingResponse>(ApiEndpoint + requestUri);
            return reply;
        }

        /// <summary>
        /// Reports the local user's activity to the companion: the seconds of input
        /// idle and whether the session is locked. Sent over the device pipe only.
        /// </summary>
        public async Task<ReportUserActivityReply> ReportUserActivity(double idleSeconds, bool sessionLocked)
        {
            var request = new ReportUserActivityRequest { idleSeconds = idleSeconds, sessionLocked = sessionLocked };
            // With no HTTP fallback, a refused, backing-off or failing pipe makes this return
            // null, and that activity report is not delivered for this call.
            return await devicePipe.SendAsync<ReportUserActivityRequest, ReportUserActivityReply>("reportuseractivity", request);
        }

        /// <summary>
        /// Gets a list of connected devices to the device.
        /// </summary>
        public async Task<GetConnectedDevicesReply> GetConnectedDevices()
        {
            const string requestUri = "serenity/getconnecteddevices";
            var request = new GetConnectedDevicesRequest();
            // Every method from here on has this shape: build a request from the arguments, then
            // call the private SendAsync with the pipe action and the HTTP path.
            return await this.SendAsync<GetConnectedDevicesRequest, GetConnectedDevicesReply>("getconnecteddevices", request, requestUri);
        }

        /// <summary>
        /// Get device info for device address.
        /// </summary>
        public async Task<DeviceInfoReply> GetDeviceInfo(ulong deviceAddress)
        {
            const string requestUri = "serenity/getdeviceinfo";
            var request = new DeviceInfoRequest { deviceAddress = deviceAddress };
            // The ulong address is written by Newtonsoft as an exact JSON integer inside the pipe
            // body, with no conversion to a double.
            return await this.SendAsync<DeviceInfoRequest, DeviceInfoReply>("getdeviceinfo", request, requestUri);
        }

        /// <summary>
        /// Gets device name and info from address.
        /// </summary>
        public async Task<GetDeviceFromAddressReply> GetDeviceFromAddress(ulong deviceAddress)
        {
            const string requestUri = "serenity/getdevicefromaddress";
            var request = new GetDeviceFromAddressRequest { deviceAddress = deviceAddress };
            // GetDeviceFromAddress and GetDeviceInfoFromAddress send the same single address field
            // but under different actions and paths, so the companion sees them as separate
            // operations.
            return await this.SendAsync<GetDeviceFromAddressRequest, GetDeviceFromAddressReply>("getdevicefromaddress", request, requestUri);
        }

        /// <summary>
        /// Gets device info from found devices address.
        /// </summary>
        public async Task<GetDeviceInfoFromAddressReply> GetDeviceInfoFromAddress(ulong deviceAddress)
        {
            const string requestUri = "serenity/getdeviceinfofromaddress";
            var request = new GetDeviceInfoFromAddressRequest { deviceAddress = deviceAddress };
            return await this.SendAsync<GetDeviceInfoFromAddressRequest, GetDeviceInfoFromAddressReply>("getdeviceinfofromaddress", request, requestUri);
        }

        /// <summary>
        /// Gets command history for a device.
        /// </summary>
        public async Task<GetCommandHistoryReply> GetCommandHistory(ulong deviceAddress)
        {
            const string requestUri = "serenity/getcommandhistory";
            var request = new GetCommandHistoryRequest { deviceAddress = deviceAddress };
            return await this.SendAsync<GetCommandHistoryRequest, GetCommandHistoryReply>("getcommandhistory", request, requestUri);
        }

        public async Task<GetTXMaxFrameSizeReply> GetTXMaxFrameSize()
        {
            const string requestUri = "serenity/gettxmaxframesize";
            var request = new GetTXMaxFrameSizeRequest();
            // GetTXMaxFrameSize and GetRXMaxFrameSize both send requests with no fields; only the
            // action and path select which frame size is asked for.
            return await this.SendAsync<GetTXMaxFrameSizeRequest, GetTXMaxFrameSizeReply>("gettxmaxframesize", request, requestUri);
        }

        public async Task<GetRXMaxFrameSizeReply> GetRXMaxFrameSize()
        {
            const string requestUri = "serenity/getrxmaxframesize";
            var request = new GetRXMaxFrameSizeRequest();
            return await this.SendAsync<GetRXMaxFrameSizeRequest, GetRXMaxFrameSizeReply>("getrxmaxframesize", request, requestUri);
        }

        public async Task<SendCommandFirmwareDownloadReply> SendCommandFirmwareDownload(ulong deviceAddress, byte[] fileBuffer)
        {
            const string requestUri = "serenity/sendcommandfirmwaredownload";
            var request = new SendCommandFirmwareDownloadRequest { deviceAddress = deviceAddress, fileBuffer = fileBuffer };
            // The whole file travels in one request. On the pipe, Newtonsoft writes the byte array
            // as a base64 string, which is then escaped again inside the outer envelope's body
            // string, so the frame grows to well over the file's own size.
            return await this.SendAsync<SendCommandFirmwareDownloadRequest, SendCommandFirmwareDownloadReply>("sendcommandfirmwaredownload", request, requestUri);
        }

        public async Task<GetFirmwareDownloadFileSizeReply> GetFirmwareDownloadFileSize(ulong deviceAddress)
        {
            const string requestUri = "serenity/getfirmwaredownloadfilesize";
            var request = new GetFirmwareDownloadFileSizeRequest { deviceAddress = deviceAddress };
            return await this.SendAsync<GetFirmwareDownloadFileSizeRequest, GetFirmwareDownloadFileSizeReply>("getfirmwaredownloadfilesize", request, requestUri);
        }

        public async Task<RequestMissingFrameTestReply> RequestMissingFrameTest()
        {
            const string requestUri = "serenity/requestmissingframetest";
            var request = new RequestMissingFrameTestRequest();
            return await this.SendAsync<RequestMissingFrameTestRequest, RequestMissingFrameTestReply>("requestmissingframetest", request, requestUri);
        }

        /// <summary>
        /// Sets the device response packet with packet contents.
        /// </summary>
        public async Task<SendCommandReply> SendCommand(ulong deviceAddress, Packet packet)
        {
            const string requestUri = "serenity/sendcommand";
            var request = new SendCommandRequest { deviceAddress = deviceAddress, packet = packet };
            // Both SendCommand overloads use the same action and path. This one sets only the
            // address and packet, leaving gattServiceEndpointType and buffer at their defaults.
            return await this.SendAsync<SendCommandRequest, SendCommandReply>("sendcommand", request, requestUri);
        }

        /// <summary>
        /// Sets the device response packet with buffer contents.
        /// </summary>
        public async Task<SendCommandReply> SendCommand(ulong deviceAddress, GattServiceEndpointType gattServiceEndpointType, byte[] buffer)
        {
            const string requestUri = "serenity/sendcommand";
            var request = new SendCommandRequest { deviceAddress = deviceAddress, gattServiceEndpointType = gattServiceEndpointType, buffer = buffer };
            // This overload sets the endpoint type and raw buffer and leaves packet unset, so one
            // request type carries either form.
            return await this.SendAsync<SendCommandRequest, SendCommandReply>("sendcommand", request, requestUri);
        }

        public async Task<SendStatusReply> SendStatus(ulong deviceAddress, byte[] buffer)
        {
            const string requestUri = "serenity/sendstatus";
            var request = new SendStatusRequest { deviceAddress = deviceAddress, buffer = buffer };
            // Like the buffer form of SendCommand, but the request has no endpoint type field,
            // only the address and bytes.
            return await this.SendAsync<SendStatusRequest, SendStatusReply>("sendstatus", request, requestUri);
        }

        /// <summary>
        /// Gets a list of available devices.
        /// </summary>
        public async Task<AvailableDevicesReply> GetAvailableDevices(bool showPairedDevices)
        {
            const string requestUri = "serenity/getavailabledevices";
            var request = new AvailableDevicesRequest { showPairedDevices = showPairedDevices };
            // The flag is sent as given, false included, because Newtonsoft writes default-valued
            // fields unless configured otherwise.
            return await this.SendAsync<AvailableDevicesRequest, AvailableDevicesReply>("getavailabledevices", request, requestUri);
        }

        public async Task<ShowPairedDevicesReply> ShowPairedDevices(bool showPairedDevices)
        {
            const string requestUri = "serenity/showpaireddevices";
            var request = new ShowPairedDevicesRequest { showPairedDevices = showPairedDevices };
            // Uses the same flag name as GetAvailableDevices but its own request type, action and
            // path.
            return await this.SendAsync<ShowPairedDevicesRequest, ShowPairedDevicesReply>("showpaireddevices", request, requestUri);
        }

        public async Task<GetPairedDevicesReply> GetPairedDevices()
        {
            const string requestUri = "serenity/getpaireddevices";
            var request = new GetPairedDevicesRequest();
            return await this.SendAsync<GetPairedDevicesRequest, GetPairedDevicesReply>("getpaireddevices", request, requestUri);
        }

        /// <summary>
        /// Returns true if radio is Bluetooth Low Energy 4.2 or higher and 
        /// is supported with Low Energy GATT services in Windows.
        /// </summary>
        public async Task<IsBluetoothLowEnergySupportedReply> IsBluetoothLowEnergySupported()
        {
            const string requestUri = "serenity/isbluetoothlowenergysupported";
            var request = new IsBluetoothLowEnergySupportedRequest();
            return await this.SendAsync<IsBluetoothLowEnergySupportedRequest, IsBluetoothLowEnergySupportedReply>("isbluetoothlowenergysupported", request, requestUri);
        }

        /// <summary>
        /// Get the bluetooth adapter address.
        /// </summary>
        public async Task<GetBluetoothAdapterAddressReply> GetBluetoothAdapterAddress()
        {
            const string requestUri = "serenity/getbluetoothadapteraddress";
            var request = new GetBluetoothAdapterAddressRequest();
            return await this.SendAsync<GetBluetoothAdapterAddressRequest, GetBluetoothAdapterAddressReply>("getbluetoothadapteraddress", request, requestUri);
        }

        /// <summary>
        /// Resets the adapter's current operation status.
        /// </summary>
        public async Task<ResetAdapterStatusReply> ResetAdapterStatus()
        {
            const string requestUri = "serenity/resetadapterstatus";
            var request = new ResetAdapterStatusRequest();
            return await this.SendAsync<ResetAdapterStatusRequest, ResetAdapterStatusReply>("resetadapterstatus", request, requestUri);
        }

        /// <summary>
        /// Reports whether the companion's Bluetooth radio is on.
        /// </summary>
        public async Task<GetBluetoothStateReply> GetBluetoothStateAsync()
        {
            const string requestUri = "serenity/getbluetoothstate";
            var request = new GetBluetoothStateRequest();
            // Despite the Async suffix, this and ChangeBluetoothStateAsync take the same route as
            // every other method here: pipe first, then an HTTP POST.
            return await this.SendAsync<GetBluetoothStateRequest, GetBluetoothStateReply>("getbluetoothstate", request, requestUri);
        }

        /// <summary>
        /// Changes the computer Bluetooth radio state.
        /// </summary>
        public async Task<ChangeBluetoothStateReply> ChangeBluetoothStateAsync(bool bluetoothState)
        {
            const string requestUri = "serenity/changebluetoothstate";
            var request = new ChangeBluetoothStateRequest { bluetoothState = bluetoothState };
            // The desired radio state is sent as a bool; the reply object is relayed as received,
            // or replaced by the HTTP result when the pipe yields nothing.
            return await this.SendAsync<ChangeBluetoothStateRequest, ChangeBluetoothStateReply>("changebluetoothstate", request, requestUri);
        }

        /// <summary>
        /// Enables or disables messaging.
        /// </summary>
        public async Task<EnableMessagingReply> EnableMessaging(bool enable)
        {
            const string requestUri = "serenity/enablemessaging";
            var request = new EnableMessagingRequest { enable = enable };
            return await this.SendAsync<EnableMessagingRequest, EnableMessagingReply>("enablemessaging", request, requestUri);
        }

        /// <summary>
        /// Returns true if companion is scanning.
        /// </summary>
        public async Task<IsScanningReply> IsScanning()
        {
            const string requestUri = "serenity/isscanning";
            var request = new BaseRequest();
            // Reuses the empty BaseRequest instead of a dedicated request type, as Ping and
            // StopScanning do.
            return await this.SendAsync<BaseRequest, IsScanningReply>("isscanning", request, requestUri);
        }

        /// <summary>
        /// Start scanning for peripheral devices.
        /// </summary>
        public async Task<BaseResponse> StartScanning(bool showPairedDevices, bool clear)
        {
            const string requestUri = "serenity/startscanning";
            // ScanRequest members are PascalCase, unlike the camelCase fields of the other
            // requests. Newtonsoft keeps member names as written by default, so this body uses
            // ShowPairedDevices and Clear as its keys.
            var request = new ScanRequest { ShowPairedDevices = showPairedDevices, Clear = clear };
            return await this.SendAsync<ScanRequest, BaseResponse>("startscanning", request, requestUri);
        }

        /// <summary>
        /// Stop scanning for peripheral devices.
        /// </summary>
        public async Task<BaseResponse> StopScanning()
        {
            const string requestUri = "serenity/stopscanning";
            var request = new BaseRequest();
            return await this.SendAsync<BaseRequest, BaseResponse>("stopscanning", request, requestUri);
        }

        /// <summary>
        /// Connects to the device described by the connection settings.
        /// </summary>
        public async Task<ConnectReply> ConnectToDevice(ConnectionSettings connectionSettings, bool sendDiscoveryMessage = false)
        {
            const string requestUri = "serenity/connecttodevice";
            // Copies six fields out of connectionSettings, which must not be null, or the call
            // throws before anything is sent. sendDiscoveryMessage comes from the argument, not
            // from the settings, and defaults to false.
            var request = new ConnectRequest
            {
                deviceAddress = connectionSettings.deviceAddress,
                readerName = connectionSettings.readerName,
                ipAddress = connectionSettings.ipAddress,
                maxWaitTimeSeconds = connectionSettings.maxWaitTimeSeconds,
                reconnect = connectionSettings.reconnect,
                failOnSkipScan = connectionSettings.failOnSkipScan,
                sendDiscoveryMessage = sendDiscoveryMessage,
            };
            return await this.SendAsync<ConnectRequest, ConnectReply>("connecttodevice", request, requestUri);
        }

        /// <summary>
        /// Returns true if connected to the device that match the connection settings used to connect.
        /// </summary>
        public async Task<IsConnectedReply> IsConnected(ulong deviceAddress)
        {
            const string requestUri = "serenity/isconnected";
            var request = new IsConnectedRequest { deviceAddress = deviceAddress };
            // IsConnected, IsDeviceConnecting and IsDeviceConnected each send only the address.
            // They differ solely in request type, action and path.
            return await this.SendAsync<IsConnectedRequest, IsConnectedReply>("isconnected", request, requestUri);
        }

        /// <summary>
        /// Returns true if a connection attempt to the device is still in progress.
        /// </summary>
        public async Task<IsDeviceConnectingReply> IsDeviceConnecting(ulong deviceAddress)
        {
            const string requestUri = "serenity/isdeviceconnecting";
            var request = new IsDeviceConnectingRequest { deviceAddress = deviceAddress };
            return await this.SendAsync<IsDeviceConnectingRequest, IsDeviceConnectingReply>("isdeviceconnecting", request, requestUri);
        }

        /// <summary>
        /// Returns true if the device is connected.
        /// </summary>
        public async Task<IsDeviceConnectedReply> IsDeviceConnected(ulong deviceAddress)
        {
            const string requestUri = "serenity/isdeviceconnected";
            var request = new IsDeviceConnectedRequest { deviceAddress = deviceAddress };
            return await this.SendAsync<IsDeviceConnectedRequest, IsDeviceConnectedReply>("isdeviceconnected", request, requestUri);
        }

        /// <summary>
        /// Reports whether the device is present in the latest discovery scan.
        /// Sent over HTTP only.
        /// </summary>
        public async Task<IsDevicePresentReply> IsDevicePresent(ulong deviceAddress)
        {
            const string requestUri = "serenity/isdevicepresent";
            var request = new IsDevicePresentRequest { deviceAddress = deviceAddress };
            // Posted straight over HTTP, so it ignores the pipe's refusal and backoff state and
            // never waits on the pipe's gate. The HttpPost result is returned unchanged.
            return await httpUtils.HttpPost<IsDevicePresentRequest, IsDevicePresentReply>(request, ApiEndpoint + requestUri);
        }

        /// <summary>
        /// Disconnect device with address. Has no effect if device is not connected or was not found active on connect.
        /// </summary>
        public async Task<DisconnectReply> DisconnectDevice(ulong deviceAddress)
        {
            const string requestUri = "serenity/disconnectdevice";
            var request = new DisconnectRequest { deviceAddress = deviceAddress };
            // Sent regardless of the device's state; this method does not call IsConnected or any
            // other check first.
            return await this.SendAsync<DisconnectRequest, DisconnectReply>("disconnectdevice", request, requestUri);
        }

        /// <summary>
        /// Releases device from companion app.
        /// </summary>
        public async Task<ReleaseReply> ReleaseDevice(ulong deviceAddress)
        {
            const string requestUri = "serenity/releasedevice";
            var request = new ReleaseRequest { deviceAddress = deviceAddress };
            // Sends the same single address field as DisconnectDevice, under its own action and
            // path.
            return await this.SendAsync<ReleaseRequest, ReleaseReply>("releasedevice", request, requestUri);
        }

        /// <summary>
        /// Gets device connection status and other connection info.
        /// </summary>
        public async Task<GetConnectedDeviceInfoReply> GetConnectedDeviceInfo(ulong deviceAddress)
        {
            const string requestUri = "serenity/getconnecteddeviceinfo";
            var request = new GetConnectedDeviceInfoRequest { deviceAddress = deviceAddress };
            return await this.SendAsync<GetConnectedDeviceInfoRequest, GetConnectedDeviceInfoReply>("getconnecteddeviceinfo", request, requestUri);
        }

        /// <summary>
        /// Unpairs a device.
        /// </summary>
        public async Task<UnpairDeviceReply> UnpairDevice(ulong deviceAddress)
        {
            const string requestUri = "serenity/unpairdevice";
            var request = new UnpairDeviceRequest { deviceAddress = deviceAddress };
            // Only the address is sent; nothing on this side checks that the device is paired.
            return await this.SendAsync<UnpairDeviceRequest, UnpairDeviceReply>("unpairdevice", request, requestUri);
        }

        /// <summary>
        /// Gets devices that support the expected service UUID.
        /// </summary>
        public async Task<GetDevicesForServiceUUIDReply> GetDevicesForServiceUUID()
        {
            const string requestUri = "serenity/getdevicesforserviceuuid";
            var request = new GetDevicesForServiceUUIDRequest();
            // The request has no fields, so the caller cannot choose the service UUID through this
            // method.
            return await this.SendAsync<GetDevicesForServiceUUIDRequest, GetDevicesForServiceUUIDReply>("getdevicesforserviceuuid", request, requestUri);
        }

        /// <summary>
        /// Parses a buffer into a packet for the given device endpoint type.
        /// </summary>
        public async Task<GetPacketReply> GetPacket(DeviceEndpointType endpointType, byte[] buffer, bool validCRC = true)
        {
            const string requestUri = "serenity/getpacket";
            // validCRC defaults to true, so callers that omit it always send true. It goes
            // alongside the buffer, which on the pipe is written as a base64 string.
            var request = new GetPacketRequest { endpointType = endpointType, buffer = buffer, validCRC = validCRC };
            return await this.SendAsync<GetPacketRequest, GetPacketReply>("getpacket", request, requestUri);
        }
    }
}
