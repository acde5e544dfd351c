using System.Net;
using DorlaDex.Common.TransferService.Core.Enum;
using Google.Protobuf.WellKnownTypes;
using GrpcDotNetNamedPipes;
using Microsoft.Extensions.Configuration;
using MsgPack;
using SerenityCompanion.Models;
using SerenityCompanion.Models.Consts;
using TransferService.Core.Enum;
using TransferService.Core.Models;
using WindowsRuntime.StandIn;
using Xunit;
using BluetoothLETransport = DorlaDex.Common.TransferService.BluetoothLE.TransferServiceImpl;
using Service = SerenityCompanionService.SerenityCompanionService;
using ServiceConfig = SerenityCompanionService.ServiceConfig;

/// <summary>
/// The service's jobs, through its own classes on the Bluetooth LE transport and a stand-in card
/// of each test's own.
/// </summary>
public class ServiceTests : IDisposable
{
    /// <summary>
    /// A free port is taken once for the class, and nothing listens on it until StartPingEndpoint
    /// runs, so by default the service's availability check fails.
    /// </summary>
    private static readonly string PingEndpoint = $"http://127.0.0.1:{Wait.FreePort()}/ping/";
    private readonly StandInCard card = StandInCard.UseOwnCard();
    private Service service;
    private HttpListener pingListener;

    public void Dispose()
    {
        service?.Cleanup();
        pingListener?.Close();
    }

    /// <summary>
    /// Keeps the service in the field so Dispose can clean it up even when an assertion fails.
    /// </summary>
    private Service StartService()
    {
        var logger = new SerenityCompanionService.Logger();
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["PingEndpoint"] = PingEndpoint }).Build();
        var serviceConfig = new ServiceConfig(config, logger);
        service = new Service(logger, new BluetoothLETransport(logger, serviceConfig), serviceConfig);
        service.Init();
        return service;
    }

    /// <summary>
    /// Answers the service's availability test with 200 OK.
    /// </summary>
    private void StartPingEndpoint()
    {
        pingListener = new HttpListener();
        pingListener.Prefixes.Add(PingEndpoint);
        pingListener.Start();
        // Answers every request with 200 in the background until Close in Dispose stops the
        // listener.
        Task.Run(async () =>
        {
            while (pingListener.IsListening)
            {
                var context = await pingListener.GetContextAsync();
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        });
    }

    private List<MessageBase> Received()
    {
        lock (card.ReceivedPayloads)
        {
            // Copies the list and decodes each payload's header while holding the lock on it.
            return card.ReceivedPayloads.ToList().Select(MessageBaseHelper.UnpackMessage<MessageBase>).ToList();
        }
    }

    private int DiscoveryRequests(int online)
    {
        lock (card.ReceivedPayloads)
        {
            return card.ReceivedPayloads.ToList()
                .Select(MessageBaseHelper.UnpackMessage<GetDiscoveryEndpointVersion>)
                .Count(x => x.MessageType == (int)SerenityMessageType.GetDiscoveryEndpointVersion && x.Online == online);
        }
    }

    [Fact]
    public async Task OnStartItConnectsThePairedCardAndPollsItsTransactionState()
    {
        StartService();

        // Two polls rather than one show that the transaction state is polled repeatedly, not sent
        // once.
        await Wait.For(() => Received().Count(x => x.MessageType == (int)SerenityMessageType.GetTransactionState) >= 2, 15);
        Assert.True(card.IsConnected);
        Assert.Equal((int)SerenityMessageType.GetDiscoveryEndpointVersion, Received().First().MessageType);
        Assert.Equal(card.Address, service.SelectedDeviceAddress);
    }

    [Fact]
    public async Task AnUnreadableReplyIsDroppedAndTheNextGoodOneResumesPolling()
    {
        card.TransactionState = GarraNorAckType.Acknowledge;
        StartService();
        await Wait.For(() => Received().Any(x => x.MessageType == (int)SerenityMessageType.GetTransactionState), 15);
        // Polls are counted a second after the first one, giving the baseline that the later wait
        // must exceed.
        await Task.Delay(1000);
        var polls = Received().Count(x => x.MessageType == (int)SerenityMessageType.GetTransactionState);

        foreach (var type in new[] { SerenityMessageType.GetTransactionStateAck, SerenityMessageType.GetWindowsCredentialsAck })
        {
            var stream = new MemoryStream();
            // Each raw array carries the current MSeq and a string in its last field, and the test
            // expects these replies to be dropped.
            Packer.Create(stream).Pack(new MessagePackObject(new List<MessagePackObject> { (int)type, MessageBaseHelper.MessageSequenceNumber, 0, "no status" }));
            card.SendPacket(DeviceEndpointType.Peripheral, stream.ToArray());
        }
        // A well-formed ack with Idle status and the matching MSeq; further polls after it show
        // that polling resumed.
        card.SendPacket(DeviceEndpointType.Peripheral, MessageBaseHelper.PackMessage(new GetTransactionStateAck { MessageType = (int)SerenityMessageType.GetTransactionStateAck, MSeq = MessageBaseHelper.MessageSequenceNumber, Status = (int)GarraNorAckType.Idle }));

        await Wait.For(() => Received().Count(x => x.MessageType == (int)SerenityMessageType.GetTransactionState) > polls, 10);
    }

    [Fact]
    public async Task ADiscoveryRequestWithNoAnswerIsRetriedThenTheCardIsDropped()
    {
        card.AnswersRequests = false;
        StartService();

        // With no answers, the card must see at least five requests and end up disconnected within
        // 20 seconds.
        await Wait.For(() => Received().Count >= 5 && !card.IsConnected, 20);
        Assert.All(Received().Take(5), x => Assert.Equal((int)SerenityMessageType.GetDiscoveryEndpointVersion, x.MessageType));
        // No transaction state poll is ever sent while discovery goes unanswered.
        Assert.DoesNotContain(Received(), x => x.MessageType == (int)SerenityMessageType.GetTransactionState);
    }

    [Fact]
    public async Task TheCardIsToldTheDiscoveryModeWhenTheWebServiceBecomesAvailable()
    {
        StartService();
        await Wait.For(() => DiscoveryRequests((int)DiscoveryEndpointType.Local) >= 1, 15);
        // Until the ping listener is up, discovery is requested only in Local mode.
        Assert.Equal(0, DiscoveryRequests((int)DiscoveryEndpointType.Online));

        StartPingEndpoint();

        await Wait.For(() => DiscoveryRequests((int)DiscoveryEndpointType.Online) >= 1, 20);
    }

    [Fact]
    public async Task EachTransportCallIsAnsweredOverTheNamedPipe()
    {
        StartService();
        await Wait.For(() => service.SelectedDeviceAddress == card.Address, 15);
        var client = new Transport.TransportClient(new NamedPipeChannel(".", NamedPipeProperties.ServicePipeName, new NamedPipeChannelOptions { ConnectionTimeout = 5000 }));

        Assert.NotNull(await client.PingAsync(new Empty()));
        Assert.NotNull(await client.ShowWindowAsync(new ShowWindowRequest { WindowType = ShowWindowType.About }));
        Assert.NotNull(await client.DeviceConnectionEventAsync(new DeviceConnectionEventRequest()));
        await client.StartScanningAsync(new ScanRequest { Clear = true });
        // GetAvailableDevices is called synchronously, over and over, until scanning has found the
        // card.
        await Wait.For(() => client.GetAvailableDevices(new AvailableDevicesRequest()).AvailableDevices.Any(x => x.Address == card.Address), 10);
        await client.StopScanningAsync(new Empty());

        var info = await client.GetDeviceInfoAsync(new DeviceInfoRequest());
        Assert.Equal(card.Address, info.Address);
        Assert.Equal(card.Name, info.Name);
        Assert.True(info.Connected);
        // Asking to connect to the card that is already connected reports Connected as false.
        Assert.False((await client.ConnectToDeviceAsync(new ConnectRequest { Address = card.Address })).Connected);

        await client.DisconnectDeviceAsync(new Empty());
        await Wait.For(() => !card.IsConnected, 10);
    }
}
