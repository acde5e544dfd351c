// Part of the companion agent stand-in: the routes, each handed on to an ITransferService, served
// over HTTP (serenity/<action>) and over the device pipe (action <action>).
using System.IO.Pipes;
using System.Net;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;
using Newtonsoft.Json;
using SerenityCompanion.Models.Models;
using SerenityCompanion.Models.Pipe;
using TransferService.Core.Interfaces;
using TransferService.VirtualChannel.Models.Models;

public class CompanionAgentSettings
{
    public string BaseUri { get; set; }

    public bool ServePipe { get; set; }

    /// <summary>
    /// Answers every pipe call with the "refused" error.
    /// </summary>
    public bool RefusePipe { get; set; }
}

public sealed class CompanionAgent : IDisposable
{
    private readonly ITransferService transport;
    private readonly CompanionAgentSettings settings;
    private readonly HttpListener http = new HttpListener();
    private readonly CancellationTokenSource stopping = new CancellationTokenSource();
    private readonly Dictionary<string, Func<string, Task<object>>> routes = new Dictionary<string, Func<string, Task<object>>>();
    private readonly List<DevicePacket> receivedPackets = new List<DevicePacket>();
    private long lastAdded;

    /// <summary>
    /// Counters the client watches for rises; the stand-in keeps them and reports them.
    /// </summary>
    public long SendFailedSeq { get; set; }
    public long CardUnresponsiveSeq { get; set; }
    public long BRIRETORelayRejectedSeq { get; set; }

    /// <summary>
    /// The actions served so far, with how each came: "http" or "pipe".
    /// </summary>
    public List<(string Action, string Transport)> Served { get; } = new List<(string, string)>();

    public CompanionAgent(ITransferService transport, CompanionAgentSettings settings)
    {
        this.transport = transport;
        this.settings = settings;
        transport.PacketNotification += e =>
        {
            lock (receivedPackets)
            {
                // Stamped in UTC ticks, as the client counts lastRequested.
                lastAdded = Math.Max(lastAdded + 1, DateTime.UtcNow.Ticks);
                receivedPackets.Add(new DevicePacket { deviceAddress = e.DeviceAddress, deviceEndpointType = e.DeviceEndpointType, payload = e.Payload, added = lastAdded });
            }
        };

        Route<BaseRequest>("ping", async _ => new PingResponse { Success = true, name = "Companion agent stand-in", version = "1.0", commsType = transport.GetCommsType() });
        Route<ReportUserActivityRequest>("reportuseractivity", async _ => new ReportUserActivityReply { Success = true });
        Route<GetConnectedDevicesRequest>("getconnecteddevices", async _ => new GetConnectedDevicesReply
        {
            Success = true,
            devices = (await transport.GetPairedDevices()).Where(x => transport.IsConnected(x.Address)).Select(x => new ConnectedDevice { Address = x.Address, Name = x.Name, Connected = true }).ToList()
        });
        Route<DeviceInfoRequest>("getdeviceinfo", async r =>
        {
            var info = transport.GetDeviceInfoFromAddress(r.deviceAddress);
            return new DeviceInfoReply { Success = true, Address = info.Address, Name = info.Name, Connected = info.IsConnected };
        });
        Route<GetDeviceFromAddressRequest>("getdevicefromaddress", async r => new SerenityCompanion.Models.Models.GetDeviceFromAddressReply { Success = true, device = transport.GetDeviceFromAddress(r.deviceAddress) as DeviceBase });
        Route<GetDeviceInfoFromAddressRequest>("getdeviceinfofromaddress", async r => new GetDeviceInfoFromAddressReply { Success = true, device = transport.GetDeviceInfoFromAddress(r.deviceAddress) });
        Route<GetCommandHistoryRequest>("getcommandhistory", async r => new GetCommandHistoryReply { Success = true, CommandHistory = transport.GetCommandHistory(r.deviceAddress) });
        Route<GetTXMaxFrameSizeRequest>("gettxmaxframesize", async _ => new GetTXMaxFrameSizeReply { Success = true, OverrideTXMTULength = transport.GetTXMaxFrameSize() });
        Route<GetRXMaxFrameSizeRequest>("getrxmaxframesize", async _ => new GetRXMaxFrameSizeReply { Success = true, OverrideRXMTULength = transport.GetRXMaxFrameSize() });
        Route<SendCommandFirmwareDownloadRequest>("sendcommandfirmwaredownload", async r => { transport.SendCommandFirmwareDownload(r.deviceAddress, r.fileBuffer); return new SendCommandFirmwareDownloadReply { Success = true }; });
        Route<GetFirmwareDownloadFileSizeRequest>("getfirmwaredownloadfilesize", async r => new GetFirmwareDownloadFileSizeReply { Success = true, fileSize = transport.GetFirmwareDownloadFileSize(r.deviceAddress) });
        Route<RequestMissingFrameTestRequest>("requestmissingframetest", async _ => { transport.RequestMissingFrameTest(); return new RequestMissingFrameTestReply { Success = true }; });
        Route<SendCommandRequest>("sendcommand", async r =>
        {
            await (r.packet != null ? transport.SendCommand(r.deviceAddress, r.packet) : transport.SendCommand(r.deviceAddress, r.gattServiceEndpointType, r.buffer));
            return new SendCommandReply { Success = true };
        });
        Route<SendStatusRequest>("sendstatus", async r => { await transport.SendStatus(r.deviceAddress, r.buffer); return new SendStatusReply { Success = true }; });
        Route<AvailableDevicesRequest>("getavailabledevices", async r => new AvailableDevicesReply { Success = true, AvailableDevices = await transport.GetAvailableDevices(r.showPairedDevices), CommsType = transport.GetCommsType() });
        Route<ShowPairedDevicesRequest>("showpaireddevices", async r => { await transport.ShowPairedDevices(r.showPairedDevices); return new ShowPairedDevicesReply { Success = true }; });
        Route<GetPairedDevicesRequest>("getpaireddevices", async _ => new GetPairedDevicesReply { Success = true, PairedDevices = await transport.GetPairedDevices() });
        Route<IsBluetoothLowEnergySupportedRequest>("isbluetoothlowenergysupported", async _ => new IsBluetoothLowEnergySupportedReply { Success = true, IsSupported = await transport.IsAdapterSupported() });
        Route<GetBluetoothAdapterAddressRequest>("getbluetoothadapteraddress", async _ => new GetBluetoothAdapterAddressReply { Success = true, AdapterAddress = await transport.GetBluetoothAdapterAddress() });
        Route<ResetAdapterStatusRequest>("resetadapterstatus", async _ => { transport.ResetAdapterStatus(); return new ResetAdapterStatusReply { Success = true }; });
        Route<GetBluetoothStateRequest>("getbluetoothstate", async _ => new GetBluetoothStateReply { Success = true, bluetoothState = await transport.GetAdapterStatus() });
        Route<ChangeBluetoothStateRequest>("changebluetoothstate", async r => { await (r.bluetoothState ? transport.EnableAdapter() : transport.DisableAdapter()); return new ChangeBluetoothStateReply { Success = true }; });
        Route<EnableMessagingRequest>("enablemessaging", async r => { transport.EnableMessaging(r.enable); return new EnableMessagingReply { Success = true }; });
        Route<BaseRequest>("isscanning", async _ => new IsScanningReply { Success = true, isScanning = transport.IsScanning() });
        Route<SerenityCompanion.Models.Models.ScanRequest>("startscanning", async r => new BaseResponse { Success = await transport.StartScanning(r.Clear) });
        Route<BaseRequest>("stopscanning", async _ => { await transport.StopScanning(); return new BaseResponse { Success = true }; });
        Route<ConnectRequest>("connecttodevice", async r =>
        {
            var connected = await transport.ConnectToDevice(new ConnectionSettings { deviceAddress = r.deviceAddress, readerName = r.readerName, ipAddress = r.ipAddress, maxWaitTimeSeconds = r.maxWaitTimeSeconds, reconnect = r.reconnect, failOnSkipScan = r.failOnSkipScan });
            if (connected && r.sendDiscoveryMessage)
            {
                await transport.SendCommand(r.deviceAddress, transport.GetPacket(DeviceEndpointType.Info, global::TransferService.Core.Models.SerenityMessage.CreateGetDiscoveryEndpoint((int)global::TransferService.Core.Enum.DiscoveryEndpointType.Local)));
            }

            return new ConnectReply { Success = true, Connected = connected };
        });
        Route<IsConnectedRequest>("isconnected", async r => new IsConnectedReply { Success = true, isConnected = transport.IsConnected(r.deviceAddress) });
        Route<IsDeviceConnectingRequest>("isdeviceconnecting", async r => new IsDeviceConnectingReply { Success = true, isDeviceConnecting = transport.IsDeviceConnecting(r.deviceAddress) });
        Route<IsDeviceConnectedRequest>("isdeviceconnected", async r => new IsDeviceConnectedReply { Success = true, isDeviceConnected = await transport.IsDeviceConnected(r.deviceAddress) });
        Route<IsDevicePresentRequest>("isdevicepresent", async r => new IsDevicePresentReply { Success = true, isDevicePresent = await transport.IsDevicePresent(r.deviceAddress) });
        Route<DisconnectRequest>("disconnectdevice", async r => new DisconnectReply { Success = transport.DisconnectDevice(r.deviceAddress) });
        Route<ReleaseRequest>("releasedevice", async r => new ReleaseReply { Success = transport.DisconnectDevice(r.deviceAddress) });
        Route<GetConnectedDeviceInfoRequest>("getconnecteddeviceinfo", async r => new GetConnectedDeviceInfoReply { Success = true, device = await transport.GetConnectedDeviceInfo(r.deviceAddress) });
        Route<UnpairDeviceRequest>("unpairdevice", async r => new UnpairDeviceReply { Success = await transport.UnpairDevice(r.deviceAddress) });
        Route<GetDevicesForServiceUUIDRequest>("getdevicesforserviceuuid", async _ => new GetDevicesForServiceUUIDReply { Success = true, availableDevices = await transport.GetDevicesForServiceUUID() });
        Route<GetPacketRequest>("getpacket", async r => new GetPacketReply { Success = true, packet = transport.GetPacket(r.endpointType, r.buffer, r.validCRC) });
        Route<CheckPacketsRequest>("checkpackets", async r =>
        {
            lock (receivedPackets)
            {
                return new CheckPacketsReply
                {
                    Success = true,
                    connected = transport.IsConnected(r.deviceAddress),
                    packets = receivedPackets.Where(x => x.added > r.lastRequested && (r.deviceAddress == 0 || x.deviceAddress == r.deviceAddress)).ToList(),
                    SendFailedSeq = SendFailedSeq,
                    CardUnresponsiveSeq = CardUnresponsiveSeq,
                    BRIRETORelayRejectedSeq = BRIRETORelayRejectedSeq
                };
            }
        });
    }

    private void Route<TRequest>(string action, Func<TRequest, Task<object>> handler)
    {
        routes[action] = async body => await handler(JsonConvert.DeserializeObject<TRequest>(string.IsNullOrEmpty(body) ? "{}" : body));
    }

    public void Start()
    {
        http.Prefixes.Add(settings.BaseUri + "serenity/");
        http.Start();
        Task.Run(ServeHttp);
        if (settings.ServePipe)
        {
            Task.Run(ServePipe);
        }

        transport.IsActive = true;
    }

    /// <summary>
    /// The reply's JSON, or null for an action that is not served.
    /// </summary>
    private async Task<string> Handle(string action, string body, string via)
    {
        if (!routes.TryGetValue(action, out var route))
        {
            return null;
        }

        lock (Served)
        {
            Served.Add((action, via));
        }

        return JsonConvert.SerializeObject(await route(body));
    }

    private async Task ServeHttp()
    {
        while (http.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await http.GetContextAsync();
            }
            catch (Exception) when (!http.IsListening)
            {
                return;
            }

            _ = Task.Run(async () =>
            {
                using var response = context.Response;
                try
                {
                    var action = context.Request.Url.AbsolutePath.Split('/').Last();
                    var reply = await Handle(action, await new StreamReader(context.Request.InputStream).ReadToEndAsync(), "http");
                    response.StatusCode = reply == null ? 404 : 200;
                    var bytes = DevicePipeProtocol.ToBytes(reply ?? string.Empty);
                    response.ContentType = "application/json";
                    await response.OutputStream.WriteAsync(bytes);
                }
                catch (Exception ex)
                {
                    response.StatusCode = 500;
                    Console.Error.WriteLine(ex);
                }
            });
        }
    }

    private async Task ServePipe()
    {
        while (!stopping.IsCancellationRequested)
        {
            var pipe = new NamedPipeServerStream(DevicePipeProtocol.PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            try
            {
                await pipe.WaitForConnectionAsync(stopping.Token);
            }
            catch (OperationCanceledException)
            {
                pipe.Dispose();
                return;
            }

            _ = Task.Run(async () =>
            {
                using (pipe)
                {
                    byte[] frame;
                    while ((frame = await DevicePipeProtocol.ReadFrameAsync(pipe, stopping.Token)) != null)
                    {
                        var request = JsonConvert.DeserializeObject<DevicePipeRequest>(DevicePipeProtocol.FromBytes(frame));
                        var reply = settings.RefusePipe
                            ? new DevicePipeReply { error = "refused" }
                            : await Handle(request.action, request.body, "pipe") is string body
                                ? new DevicePipeReply { ok = true, body = body }
                                : new DevicePipeReply { error = $"unknown action {request.action}" };
                        await DevicePipeProtocol.WriteFrameAsync(pipe, DevicePipeProtocol.ToBytes(JsonConvert.SerializeObject(reply)), stopping.Token);
                    }
                }
            });
        }
    }

    public void Dispose()
    {
        stopping.Cancel();
        http.Close();
    }
}
