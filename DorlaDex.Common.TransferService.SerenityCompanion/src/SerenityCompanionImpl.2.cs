using System;
using System.Threading.Tasks;
using DorlaDex.Common.Utilities;
using DorlaDex.Common.TransferService.SerenityCompanion.Consts;
using SerenityCompanion.Models.Models;
using DorlaDex.Common.TransferService.Core.Enum;

namespace DorlaDex.Common.TransferService.SerenityCompanion
{
    /// <summary>
    /// SerenityCompanionImpl, a data transmission service
    /// </summary>
    public class SerenityCompanionImpl
    {
        /// <summary>
        /// The Logger
        /// </summary>
        protected ILogger Logger;

        /// <summary>
        /// The Http utils
        /// </summary>
        private HttpUtils httpUtils;

        /// <summary>
        /// The Serenity Api endpoint
        /// </summary>
        private string ApiEndpoint;

        /// <summary>
        /// Initializes a new instance of the <see cref="SerenityCompanionImpl"/> class.
        /// </summary>
        /// <param name="logger">the logger</param>
        public SerenityCompanionImpl(ILogger logger)
        {
            // The logger is stored first because the HttpUtils built on the next line is given
            // this same instance.
            Logger = logger;
            // HttpUtils must exist before SetApiEndpoint is called below, because that method
            // forwards the endpoint to it. Swapping these lines would hit a null reference during
            // construction.
            httpUtils = new HttpUtils(Logger);
            // The timeout is set once here and applies to every call this class makes, including
            // the slow ones such as connecting and firmware blocks. A call that runs longer than
            // DataTransmission.HttpClientTimeoutSeconds is cut off by the HTTP layer, not by this
            // class.
            httpUtils.SetTimeout(DataTransmission.HttpClientTimeoutSeconds);
            // This sets the default base address. Callers can point the instance elsewhere later
            // through SetApiEndpoint.
            SetApiEndpoint(DataTransmission.SerenityCompanionBaseUri);
        }

        /// <summary>
        /// Sets the API deviceEndpoint
        /// </summary>
        /// <param name="apiEndpoint">the deviceEndpoint</param>
        public void SetApiEndpoint(string apiEndpoint)
        {
            // The field and the HttpUtils endpoint are updated together so they never disagree.
            // Every route string in this class is a relative path such as "serenity/isscanning",
            // and it only works against the base set here. The value is passed through unchecked,
            // so a null or malformed address only shows up when a request is made.
            ApiEndpoint = apiEndpoint;
            httpUtils.SetApiEndpoint(ApiEndpoint);
        }

        #region Communications
        /// <summary>
        /// Gets the device from a bluetooth address
        /// </summary>
        /// <param name="deviceAddress">the device address</param>
        /// <returns>the response</returns>
        public async Task<GetDeviceFromAddressReply> GetDeviceFromAddress(ulong deviceAddress)
        {
            // The route is a fixed relative path that is joined to the API endpoint. Renaming it
            // breaks the call unless the companion service changes to match.
            var deviceEndpointFormat = "serenity/getdevicefromaddress";
            var request = new GetDeviceFromAddressRequest()
            {
                deviceAddress = deviceAddress,
            };

            // The reply is returned as HttpPost produces it. This method adds no null check, retry
            // or error mapping, so any failure reaches the caller in whatever form HttpPost gives
            // it.
            var response = await httpUtils.HttpPost<GetDeviceFromAddressRequest, GetDeviceFromAddressReply>(request, deviceEndpointFormat);

            return response;
        }

        /// <summary>
        /// Gets the device information from a bluetooth address
        /// </summary>
        /// <param name="deviceAddress">the device address</param>
        /// <returns>the response</returns>
        public async Task<GetDeviceInfoFromAddressReply> GetDeviceInfoFromAddress(ulong deviceAddress)
        {
            var deviceEndpointFormat = "serenity/getdeviceinfofromaddress";
            var request = new GetDeviceInfoFromAddressRequest()
            {
                deviceAddress = deviceAddress,
            };

            var response = await httpUtils.HttpPost<GetDeviceInfoFromAddressRequest, GetDeviceInfoFromAddressReply>(request, deviceEndpointFormat);

            return response;
        }

        /// <summary>
        /// Gets the command history for a device
        /// </summary>
        /// <param name="deviceAddress">the device address</param>
        /// <returns>the response</returns>
        public async Task<GetCommandHistoryReply> GetCommandHistory(ulong deviceAddress)
        {
            var deviceEndpointFormat = "serenity/getcommandhistory";
            var request = new GetCommandHistoryRequest()
            {
                deviceAddress = deviceAddress,
            };

            var response = await httpUtils.HttpPost<GetCommandHistoryRequest, GetCommandHistoryReply>(request, deviceEndpointFormat);

            return response;
        }

        /// <summary>
        /// Gets the TX max frame size
        /// </summary>
        /// <returns>the response</returns>
        public async Task<GetTXMaxFrameSizeReply> GetTXMaxFrameSize()
        {
            var deviceEndpointFormat = "serenity/gettxmaxframesize";
            // The request body is sent even though it carries no fields, so the service always
            // receives a typed request for this route.
            var request = new GetTXMaxFrameSizeRequest()
            {
            };

            var response = await httpUtils.HttpPost<GetTXMaxFrameSizeRequest, GetTXMaxFrameSizeReply>(request, deviceEndpointFormat);

            return response;
        }

        /// <summary>
        /// Gets the RX max frame size
        /// </summary>
        /// <returns>the response</returns>
        public async Task<GetRXMaxFrameSizeReply> GetRXMaxFrameSize()
        {
            var deviceEndpointFormat = "serenity/getrxmaxframesize";
            var request = new GetRXMaxFrameSizeRequest()
            {
            };

            var response = await httpUtils.HttpPost<GetRXMaxFrameSizeRequest, GetRXMaxFrameSizeReply>(request, deviceEndpointFormat);

            return response;
        }

        /// <summary>
        /// Sends the firmware block command to the device
        /// </summary>
        /// <param name="deviceAddress">the device address</param>
        /// <param name="fileBuffer">the firmware file buffer</param>
        /// <returns>the response</returns>
        public async Task<SendCommandFirmwareDownloadReply> SendCommandFirmwareDownload(ulong deviceAddress, byte[] fileBuffer)
        {
            var deviceEndpointFormat = "serenity/sendcommandfirmwaredownload";
            // The whole firmware buffer is placed in one request, so the size of the request body
            // grows with the buffer. The buffer is passed on without a length or null check.
            var request = new SendCommandFirmwareDownloadRequest()
            {
                deviceAddress = deviceAddress,
                fileBuffer = fileBuffer,
            };

            var response = await httpUtils.HttpPost<SendCommandFirmwareDownloadRequest, SendCommandFirmwareDownloadReply>(request, deviceEndpointFormat);

            return response;
        }

        /// <summary>
        /// Gets the firmware file total size
        /// </summary>
        /// <param name="deviceAddress">the device address</param>
        /// <returns>the response</returns>
        public async Task<GetFirmwareDownloadFileSizeReply> GetFirmwareDownloadFileSize(ulong deviceAddress)
        {
            var deviceEndpointFormat = "serenity/getfirmwaredownloadfilesize";
            var request = new GetFirmwareDownloadFileSizeRequest()
            {
                deviceAddress = deviceAddress,
            };

            var response = await httpUtils.HttpPost<GetFirmwareDownloadFileSizeRequest, GetFirmwareDownloadFileSizeReply>(request, deviceEndpointFormat);

            return response;
        }

        /// <summary>
        /// Requests the missing frame test
        /// </summary>
        /// <returns>the response</returns>
        public async Task<RequestMissingFrameTestReply> RequestMissingFrameTest()
        {
            var deviceEndpointFormat = "serenity/requestmissingframetest";
            var request = new RequestMissingFrameTestRequest()
            {
            };

            var response = await httpUtils.HttpPost<RequestMissingFrameTestRequest, RequestMissingFrameTestReply>(request, deviceEndpointFormat);

            return response;
        }

        /// <summary>
        /// Sends a Command to a device
        /// </summary>
        /// <param name="deviceAddress">the deviceAddress</param>
        /// <param name="packet">the packet</param>
        /// <returns>the response</returns>
        public async Task<SendCommandReply> SendCommand(ulong deviceAddress, DorlaDex.Common.TransferService.Core.Models.Packet packet)
        {
            // Both SendCommand overloads post to this same route. This one fills only the packet,
            // so gattServiceEndpointType and buffer stay at their default values.
            var deviceEndpointFormat = "serenity/sendcommand";
            var request = new SendCommandRequest()
            {
                deviceAddress = deviceAddress,
                packet = packet,
            };

            var response = await httpUtils.HttpPost<SendCommandRequest, SendCommandReply>(request, deviceEndpointFormat);

            return response;
        }

        /// <summary>
        /// Sends a Command to a device
        /// </summary>
        /// <param name="deviceAddress">the deviceAddress</param>
        /// <param name="gattServiceEndpointType">the gatt service endpoint type</param>
        /// <param name="buffer">the buffer</param>
        /// <returns>the response</returns>
        public async Task<SendCommandReply> SendCommand(ulong deviceAddress, GattServiceEndpointType gattServiceEndpointType, byte[] buffer)
        {
            // This overload posts to the same route as the packet overload. It fills
            // gattServiceEndpointType and buffer and leaves packet at its default, so the service
            // has to tell the two forms apart by which fields are set.
            var deviceEndpointFormat = "serenity/sendcommand";
            var request = new SendCommandRequest()
            {
                deviceAddress = deviceAddress,
                gattServiceEndpointType = gattServiceEndpointType,
                buffer = buffer
            };

            var response = await httpUtils.HttpPost<SendCommandRequest, SendCommandReply>(request, deviceEndpointFormat);

            return response;
        }

        /// <summary>
        /// Sends the status to the device
        /// </summary>
        /// <param name="deviceAddress">the deviceAddress</param>
        /// <param name="buffer">the buffer</param>
        /// <returns>the response</returns>
        public async Task<SendStatusReply> SendStatus(ulong deviceAddress, byte[] buffer)
        {
            // The buffer is forwarded exactly as given. Its framing and contents are up to the
            // caller.
            var deviceEndpointFormat = "serenity/sendstatus";
            var request = new SendStatusRequest()
            {
                deviceAddress = deviceAddress,
                buffer = buffer
            };

            var response = await httpUtils.HttpPost<SendStatusRequest, SendStatusReply>(request, deviceEndpointFormat);

            return response;
        }

        #endregion Endpoints

        #region Serenity API

        /// <summary>
        /// Gets the available devices.
        /// </summary>
        /// <param name="showPairedDevices">if set to <c>true</c> [show paired devices].</param>
        /// <returns></returns>
        public async Task<AvailableDevicesReply> GetAvailableDevices(bool showPairedDevices)
        {
            var endpoint = "serenity/getavailabledevices";
            var request = new AvailableDevicesRequest()
            {
                showPairedDevices = showPairedDevices,
            };

            var response = await httpUtils.HttpPost<AvailableDevicesRequest, AvailableDevicesReply>(request, endpoint);

            return response;
        }

        /// <summary>
        /// Shows the paired devices.
        /// </summary>
        /// <param name="showPairedDevices">if set to <c>true</c> [show paired devices].</param>
        /// <returns></returns>
        public async Task<ShowPairedDevicesReply> ShowPairedDevices(bool showPairedDevices)
        {
            // This posts the same flag as GetAvailableDevices, but to a different route.
            var endpoint = "serenity/showpaireddevices";
            var request = new ShowPairedDevicesRequest()
            {
                showPairedDevices = showPairedDevices,
            };

            var response = await httpUtils.HttpPost<ShowPairedDevicesRequest, ShowPairedDevicesReply>(request, endpoint);

            return response;
        }

        /// <summary>
        /// Gets the paired devices.
        /// </summary>
        /// <returns></returns>
        public async Task<GetPairedDevicesReply> GetPairedDevices()
        {
            var endpoint = "serenity/getpaireddevices";
            var request = new GetPairedDevicesRequest()
            {
            };

            var response = await httpUtils.HttpPost<GetPairedDevicesRequest, GetPairedDevicesReply>(request, endpoint);

            return response;
        }

        /// <summary>
        /// Determines whether [is bluetooth low energy supported].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is bluetooth low energy supported]; otherwise, <c>false</c>.
        /// </returns>
        public async Task<IsBluetoothLowEnergySupportedReply> IsBluetoothLowEnergySupported()
        {
            var endpoint = "serenity/isbluetoothlowenergysupported";
            var request = new IsBluetoothLowEnergySupportedRequest()
            {
            };

            var response = await httpUtils.HttpPost<IsBluetoothLowEnergySupportedRequest, IsBluetoothLowEnergySupportedReply>(request, endpoint);

            return response;
        }

        /// <summary>
        /// Gets the bluetooth adapter address
        /// </summary>
        /// <returns>the bluetooth adapter address</returns>
        public async Task<GetBluetoothAdapterAddressReply> GetBluetoothAdapterAddress()
        {
            var endpoint = "serenity/getbluetoothadapteraddress";
            var request = new GetBluetoothAdapterAddressRequest()
            {
            };

            var response = await httpUtils.HttpPost<GetBluetoothAdapterAddressRequest, GetBluetoothAdapterAddressReply>(request, endpoint);

            return response;
        }

        /// <summary>
        /// Resets the adapter status
        /// </summary>
        /// <returns>the response</returns>
        public async Task<ResetAdapterStatusReply> ResetAdapterStatus()
        {
            var endpoint = "serenity/resetadapterstatus";
            var request = new ResetAdapterStatusRequest()
            {
            };

            var response = await httpUtils.HttpPost<ResetAdapterStatusRequest, ResetAdapterStatusReply>(request, endpoint);

            return response;
        }

        /// <summary>
        /// Gets the bluetooth state
        /// </summary>
        /// <returns>the bluetooth state</returns>
        public async Task<GetBluetoothStateReply> GetBluetoothStateAsync()
        {
            var endpoint = "serenity/getbluetoothstate";
            var request = new GetBluetoothStateRequest()
            {
            };

            var response = await httpUtils.HttpPost<GetBluetoothStateRequest, GetBluetoothStateReply>(request, endpoint);

            return response;
        }

        /// <summary>
        /// Changes the bluetooth state
        /// </summary>
        /// <param name="bluetoothState">if true, bluetooth state is ON, elseif false - OFF</param>
        /// <returns>the bluetooth ON/OFF response</returns>
        public async Task<ChangeBluetoothStateReply> ChangeBluetoothStateAsync(bool bluetoothState)
        {
            var endpoint = "serenity/changebluetoothstate";
            // A value of true asks for Bluetooth to be turned on and false asks for it to be
            // turned off. The reply reports the outcome.
            var request = new ChangeBluetoothStateRequest()
            {
                bluetoothState = bluetoothState,
            };

            var response = await httpUtils.HttpPost<ChangeBluetoothStateRequest, ChangeBluetoothStateReply>(request, endpoint);

            return response;
        }

        /// <summary>
        /// Enables the notification subscription
        /// </summary>
        /// <param name="enable">to start receiving notification</param>
        /// <returns>the response</returns>
        public async Task<EnableMessagingReply> EnableMessaging(bool enable)
        {
            var endpointTypeFormat = "serenity/enablemessaging";

            // Passing false sends the same request with the flag cleared.
            var request = new EnableMessagingRequest()
            {
                enable = enable,
            };

            var response = await httpUtils.HttpPost<EnableMessagingRequest, EnableMessagingReply>(request, endpointTypeFormat);

            return response;
        }

        /// <summary>
        /// Gets a scanning status
        /// </summary>
        /// <returns>the response</returns>
        public async Task<IsScanningReply> IsScanning()
        {
            var endpointTypeFormat = "serenity/isscanning";
            // No request type specific to this route is used. A plain BaseRequest is enough
            // because the call has no parameters.
            var request = new BaseRequest()
            {
            };

            var response = await httpUtils.HttpPost<BaseRequest, IsScanningReply>(request, endpointTypeFormat);

            return response;
        }
        /// <summary>
        /// Starts to scan for devices
        /// </summary>
        /// <param name="showPairedDevices">to enable paired devices in scan results</param>
        /// <param name="clear">to clear the previous scan results</param>
        /// <returns>the response</returns>
        public async Task<BaseResponse> StartScanning(bool showPairedDevices, bool clear)
        {
            var endpointTypeFormat = "serenity/startscanning";
            // These property names are PascalCase, unlike the camelCase fields in the other
            // requests. They must match ScanRequest exactly as that type defines them.
            var request = new ScanRequest()
            {
                ShowPairedDevices = showPairedDevices,
                Clear = clear
            };

            // The reply is typed as a plain BaseResponse, so callers get no scan data from this
            // call. Results are read through other calls such as GetAvailableDevices.
            var response = await httpUtils.HttpPost<ScanRequest, BaseResponse>(request, endpointTypeFormat);

            return response;
        }

        /// <summary>
        /// Stop scanning for devices
        /// </summary>
        /// <returns>the response</returns>
        public async Task<BaseResponse> StopScanning()
        {
            var endpointTypeFormat = "serenity/stopscanning";
            // A plain BaseRequest carries no parameters, so this stops whatever scan is running
            // rather than one chosen by the caller.
            var request = new BaseRequest()
            {
            };

            var response = await httpUtils.HttpPost<BaseRequest, BaseResponse>(request, endpointTypeFormat);

            return response;
        }

        /// <summary>
        /// Connects to a device
        /// </summary>
        /// <param name="deviceAddress">the deviceAddress</param>
        /// <param name="maxWaitTimeSeconds">the max wait time in seconds</param>
        /// <param name="reconnect">to enable reconnecting</param>
        /// <param name="failOnSkipScan">to fail if scan is skipped</param>
        /// <param name="sendDiscoveryMessage">to send a discovery message</param>
        /// <returns>the response</returns>
        public async Task<ConnectReply> ConnectToDevice(ulong deviceAddress, int maxWaitTimeSeconds, bool reconnect, bool failOnSkipScan = false, bool sendDiscoveryMessage = false)
        {
            var endpointTypeFormat = "serenity/connecttodevice";
            // maxWaitTimeSeconds is passed through without a range check. If it is longer than the
            // client timeout set in the constructor, the HTTP call can be cut off before the
            // service finishes waiting. failOnSkipScan and sendDiscoveryMessage default to false
            // when the caller leaves them out.
            var request = new ConnectRequest()
            {
                deviceAddress = deviceAddress,
                maxWaitTimeSeconds = maxWaitTimeSeconds,
                reconnect = reconnect,
                failOnSkipScan = failOnSkipScan,
                sendDiscoveryMessage = sendDiscoveryMessage
            };

            var response = await httpUtils.HttpPost<ConnectRequest, ConnectReply>(request, endpointTypeFormat);

            return response;
        }

        /// <summary>
        /// Checks if device is connected
        /// </summary>
        /// <param name="deviceAddress">the deviceAddress</param>
        /// <returns>the response</returns>
        public async Task<IsConnectedReply> IsConnected(ulong deviceAddress)
        {
            // This route is separate from isdeviceconnected below. The two return different reply
            // types, so they are not interchangeable.
            var endpointTypeFormat = "serenity/isconnected";
            var request = new IsConnectedRequest()
            {
                deviceAddress = deviceAddress,
            };

            var response = await httpUtils.HttpPost<IsConnectedRequest, IsConnectedReply>(request, endpointTypeFormat);

            return response;
        }


        /// <summary>
        /// Determines whether [is device connecting] [the specified device address].
        /// </summary>
        /// <param name="deviceAddress">The device address.</param>
        /// <returns></returns>
        public async Task<IsDeviceConnectingReply> IsDeviceConnecting(ulong deviceAddress)
        {
            var endpoint = "serenity/isdeviceconnecting";
            var request = new IsDeviceConnectingRequest()
            {
                deviceAddress = deviceAddress,
            };

            var response = await httpUtils.HttpPost<IsDeviceConnectingRequest, IsDeviceConnectingReply>(request, endpoint);

            return response;
        }

        /// <summary>
        /// Determines whether [is device connected] [the specified device address].
        /// </summary>
        /// <param name="deviceAddress">The device address.</param>
        /// <returns></returns>
        public async Task<IsDeviceConnectedReply> IsDeviceConnected(ulong deviceAddress)
        {
            var endpoint = "serenity/isdeviceconnected";
            var request = new IsDeviceConnectedRequest()
            {
                deviceAddress = deviceAddress,
            };

            var response = await httpUtils.HttpPost<IsDeviceConnectedRequest, IsDeviceConnectedReply>(request, endpoint);

            return response;
        }

        /// <summary>
        /// Disconnects the device.
        /// </summary>
        /// <param name="deviceAddress">The device address.</param>
        /// <returns></returns>
        public async Task<DisconnectReply> DisconnectDevice(ulong deviceAddress)
        {
            var endpoint = "serenity/disconnectdevice";
            var request = new DisconnectRequest()
            {
                deviceAddress = deviceAddress,
            };

            var response = await httpUtils.HttpPost<DisconnectRequest, DisconnectReply>(request, endpoint);

            return response;
        }

        /// <summary>
        /// Gets the connected device information.
        /// </summary>
        /// <param name="deviceAddress">The device address.</param>
        /// <returns></returns>
        public async Task<GetConnectedDeviceInfoReply> GetConnectedDeviceInfo(ulong deviceAddress)
        {
            var endpoint = "serenity/getconnecteddeviceinfo";
            var request = new GetConnectedDeviceInfoRequest()
            {
                deviceAddress = deviceAddress,
            };

            var response = await httpUtils.HttpPost<GetConnectedDeviceInfoRequest, GetConnectedDeviceInfoReply>(request, endpoint);

            return response;
        }

        /// <summary>
        /// Unpairs the device.
        /// </summary>
        /// <param name="deviceAddress">The device address.</param>
        /// <returns></returns>
        public async Task<UnpairDeviceReply> UnpairDevice(ulong deviceAddress)
        {
            var endpoint = "serenity/unpairdevice";
            var request = new UnpairDeviceRequest()
            {
                deviceAddress = deviceAddress,
            };

            var response = await httpUtils.HttpPost<UnpairDeviceRequest, UnpairDeviceReply>(request, endpoint);

            return response;
        }

        /// <summary>
        /// Gets the devices for service UUID.
        /// </summary>
        /// <returns></returns>
        public async Task<GetDevicesForServiceUUIDReply> GetDevicesForServiceUUID()
        {
            var endpoint = "serenity/getdevicesforserviceuuid";
            var request = new GetDevicesForServiceUUIDRequest()
            {
            };

            var response = await httpUtils.HttpPost<GetDevicesForServiceUUIDRequest, GetDevicesForServiceUUIDReply>(request, endpoint);

            return response;
        }

        /// <summary>
        /// Gets the packet from a buffer
        /// </summary>
        /// <param name="endpointType">the device endpoint type</param>
        /// <param name="buffer">the buffer</param>
        /// <param name="validCRC">indicates if the DorlaDex has CRC enabled/disabled for the command</param>
        /// <returns>the response</returns>
        public async Task<GetPacketReply> GetPacket(DeviceEndpointType endpointType, byte[] buffer, bool validCRC = true)
        {
            var endpoint = "serenity/getpacket";
            // validCRC defaults to true, so callers have to pass false on purpose for commands
            // that have CRC turned off. The buffer and endpointType are sent as given.
            var request = new GetPacketRequest
            {
                endpointType = endpointType,
                buffer = buffer,
                validCRC = validCRC,
            };

            var response = await httpUtils.HttpPost<GetPacketRequest, GetPacketReply>(request, endpoint);

            return response;
        }
        #endregion
    }
}
