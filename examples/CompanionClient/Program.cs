// Example: the companion client transport as a caller uses it, against the companion agent
// stand-in (dotnet run --project stubs/CompanionAgent): ping, list the available devices, connect
// the card, send the discovery request and print the ack that arrives as a PacketNotification,
// then disconnect.
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;
using DorlaDex.Common.TransferService.SerenityCompanion;
using TransferService.Core.Models;

var logger = new DorlaDex.Common.Loggers.SeriLog.Logger();
logger.Configure(Path.Combine(Path.GetTempPath(), "companion-client-example.log"));

var ping = await new SerenityCompanionImpl(logger).Ping();
Console.WriteLine($"Ping: {ping?.name} {ping?.version} {ping?.commsType}");

var transport = new TransferServiceImpl(logger) { IsActive = true };
var ack = new TaskCompletionSource<PacketReceivedArgs>();
transport.PacketNotification += e => ack.TrySetResult(e);

await transport.StartScanning(true);
await Task.Delay(3000);
var devices = await transport.GetAvailableDevices(false);
await transport.StopScanning();
devices.ForEach(x => Console.WriteLine($"Available: {x.Address:X12} {x.Name} {x.SignalStrength}dBm paired {x.IsPaired}"));
var card = devices.First();

Console.WriteLine($"Connect {card.Address:X12}: {await transport.ConnectToDevice(new ConnectionSettings { deviceAddress = card.Address, maxWaitTimeSeconds = 30 })}");
await transport.SendCommand(card.Address, transport.GetPacket(DeviceEndpointType.Info, SerenityMessage.CreateGetDiscoveryEndpoint((int)global::TransferService.Core.Enum.DiscoveryEndpointType.Local)));
var answer = await ack.Task.WaitAsync(TimeSpan.FromSeconds(10));
var discoveryAck = MessageBaseHelper.UnpackMessage<GetDiscoveryEndpointVersionAck>(answer.Payload);
Console.WriteLine($"PacketNotification on {answer.DeviceEndpointType}: message {discoveryAck.MessageType}, version {discoveryAck.Version}, endpoints {string.Join(",", discoveryAck.GetListEndpoints(answer.Payload))}");

Console.WriteLine($"Disconnect: {transport.DisconnectDevice(card.Address)}");
