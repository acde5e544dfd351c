// Example: plays the named-pipe host's part against the running service
// (dotnet run --project SerenityCompanionService): calls each Transport method and prints the
// replies.
using Google.Protobuf.WellKnownTypes;
using GrpcDotNetNamedPipes;
using SerenityCompanion.Models;
using SerenityCompanion.Models.Consts;

var channel = new NamedPipeChannel(".", NamedPipeProperties.ServicePipeName, new NamedPipeChannelOptions { ConnectionTimeout = 5000 });
var client = new Transport.TransportClient(channel);

await client.PingAsync(new Empty());
Console.WriteLine("Ping: answered");

await client.StartScanningAsync(new ScanRequest { Clear = true });
Console.WriteLine("StartScanning: answered");
await Task.Delay(3000);
var available = await client.GetAvailableDevicesAsync(new AvailableDevicesRequest());
Console.WriteLine($"GetAvailableDevices: {available}");
await client.StopScanningAsync(new Empty());
Console.WriteLine("StopScanning: answered");

var address = available.AvailableDevices.FirstOrDefault()?.Address ?? 0;
Console.WriteLine($"ConnectToDevice {address:X12}: {await client.ConnectToDeviceAsync(new ConnectRequest { Address = address })}");
await Task.Delay(3000);
Console.WriteLine($"GetDeviceInfo: {await client.GetDeviceInfoAsync(new DeviceInfoRequest())}");
Console.WriteLine($"ShowWindow: {await client.ShowWindowAsync(new ShowWindowRequest { WindowType = ShowWindowType.Main })}");
Console.WriteLine($"DeviceConnectionEvent: {await client.DeviceConnectionEventAsync(new DeviceConnectionEventRequest())}");
await client.DisconnectDeviceAsync(new Empty());
Console.WriteLine("DisconnectDevice: answered");
Console.WriteLine($"GetDeviceInfo: {await client.GetDeviceInfoAsync(new DeviceInfoRequest())}");
