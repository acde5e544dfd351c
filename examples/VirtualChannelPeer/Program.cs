// Example: VirtualChannelImpl against a peer playing the remote end of the virtual channel. The
// peer answers Ping, GetAvailableDevices and ConnectToDevice, then pushes one packet.
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;
using DorlaDex.Common.TransferService.VirtualChannel;
using Newtonsoft.Json;
using TransferService.VirtualChannel.Models.Models;

using var peer = new VirtualChannelPeer();
var logger = new DorlaDex.Common.Loggers.SeriLog.Logger();
logger.Configure(Path.Combine(Path.GetTempPath(), "virtual-channel-example.log"));
var channel = new VirtualChannelImpl(logger);
var pushed = new TaskCompletionSource<CheckPacketsReply>();
channel.CheckPacketsNotification += reply => pushed.TrySetResult(reply);

channel.OpenChannel();
await peer.WaitForConnectionAsync();

var ping = channel.Ping();
var devices = channel.GetAvailableDevices(false);
var connect = channel.ConnectToDevice(0x2CA02F000001, 30, false);
for (var i = 0; i < 3; i++)
{
    var request = await peer.ReadRequestAsync();
    Console.WriteLine($"peer got {request.Type} #{request.ContextId}");
    VirtualChannelMessageBase reply = request switch
    {
        PingRequest => new PingResponse { version = "1.0" },
        AvailableDevicesRequest => new AvailableDevicesReply { AvailableDevices = new List<DeviceInfo> { new DeviceInfo { Address = 0x2CA02F000001, Name = "GarraNor 0001" } } },
        ConnectRequest => new ConnectReply { Connected = true },
        _ => null
    };
    reply.ContextId = request.ContextId;
    reply.Success = true;
    await peer.SendAsync(reply);
}

Console.WriteLine($"Ping: {JsonConvert.SerializeObject(await ping)}");
Console.WriteLine($"GetAvailableDevices: {JsonConvert.SerializeObject((await devices).AvailableDevices.Select(x => new { x.Address, x.Name }))}");
Console.WriteLine($"ConnectToDevice: {JsonConvert.SerializeObject(await connect)}");

var packet = new Packet { PacketId = 1, ControlFrameHeader = new ControlFrameHeader { EndpointType = DeviceEndpointType.Info, PacketLength = 2 }, ListFrames = new List<Frame> { new Frame { FrameId = 1, PacketId = 1, FrameData = new byte[] { 0x91, 0x01 } } } };
await peer.SendAsync(new CheckPacketsReply { ContextId = -1, connected = true, packets = new List<DevicePacket> { new DevicePacket { deviceAddress = 0x2CA02F000001, added = 1, packet = packet } } });
var push = await pushed.Task.WaitAsync(TimeSpan.FromSeconds(10));
Console.WriteLine($"CheckPacketsNotification: {push.packets.Count} packet(s) from {push.packets[0].deviceAddress:X12}, connected {push.connected}");
channel.closing = true;
channel.CloseChannel();
