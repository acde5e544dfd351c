using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;
using DorlaDex.Common.TransferService.SerenityCompanion;
using DorlaDex.Common.TransferService.SerenityCompanion.Consts;
using SerenityCompanion.Models.Pipe;
using TransferService.Core.Enum;
using TransferService.Core.Models;
using WindowsRuntime.StandIn;
using Xunit;
using BluetoothLETransport = DorlaDex.Common.TransferService.BluetoothLE.TransferServiceImpl;

/// <summary>
/// The companion client transport against the companion agent stand-in, which runs in-process on
/// the Bluetooth LE transport and a stand-in card of each test's own.
/// </summary>
public class CompanionClientTests : IDisposable
{
    /// <summary>
    /// A card of this test's own, with the same settings as the shared one, made Current for this
    /// flow and the work it starts.
    /// </summary>
    private readonly StandInCard card = StandInCard.UseOwnCard();
    private CompanionAgent agent;
    private TransferServiceImpl client;

    public CompanionClientTests()
    {
        DataTransmission.SerenityCompanionBaseUri = $"http://localhost:{Wait.FreePort()}/";
        // The "N" format gives 32 hex digits with no dashes, so each test's pipe name is unique.
        DevicePipeProtocol.PipeName = "companion-test-" + Guid.NewGuid().ToString("N");
    }

    public void Dispose()
    {
        // Null when the test never started a client, as in the test of an absent agent.
        if (client != null)
        {
            client.IsActive = false;
            client.DisconnectDevice(card.Address);
        }

        agent?.Dispose();
    }

    private TransferServiceImpl StartClient(bool servePipe = true, bool refusePipe = false)
    {
        var logger = new DorlaDex.Common.Loggers.SeriLog.Logger();
        agent = new CompanionAgent(new BluetoothLETransport(logger, new ServiceConfig()), new CompanionAgentSettings { BaseUri = DataTransmission.SerenityCompanionBaseUri, ServePipe = servePipe, RefusePipe = refusePipe });
        agent.Start();
        client = new TransferServiceImpl(logger);
        return client;
    }

    private async Task ConnectCard()
    {
        Assert.True(await client.ConnectToDevice(new ConnectionSettings { deviceAddress = card.Address, maxWaitTimeSeconds = 10 }));
        client.IsActive = true;
    }

    private List<string> ServedOver(string transport)
    {
        // The names are copied under the lock, so the assertions work on a snapshot.
        lock (agent.Served)
        {
            return agent.Served.Where(x => x.Transport == transport).Select(x => x.Action).ToList();
        }
    }

    [Fact]
    public async Task ACallGoesOverThePipeWhenTheAgentServesIt()
    {
        StartClient();

        Assert.Contains(await client.GetPairedDevices(), x => x.Address == card.Address);

        Assert.Contains("getpaireddevices", ServedOver("pipe"));
        Assert.DoesNotContain("getpaireddevices", ServedOver("http"));
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, true)]
    public async Task ACallGoesOverHttpWhenThePipeIsAbsentOrRefused(bool servePipe, bool refusePipe)
    {
        StartClient(servePipe, refusePipe);

        Assert.Contains(await client.GetPairedDevices(), x => x.Address == card.Address);
        Assert.True(await client.IsAdapterSupported());

        // Exact list and order: each call reaches the agent once, over HTTP.
        Assert.Equal(new List<string> { "getpaireddevices", "isbluetoothlowenergysupported" }, ServedOver("http"));
        Assert.Empty(ServedOver("pipe"));
    }

    [Fact]
    public async Task PollingDeliversARequestOnceAndAcknowledgesIt()
    {
        StartClient();
        var packets = new List<PacketReceivedArgs>();
        client.PacketNotification += e => { lock (packets) packets.Add(e); };
        var handlerFailed = 0;
        // This handler throws on the first device notification only; the test checks that delivery
        // and the ack still happen once despite it.
        client.DeviceNotification += e => { if (Interlocked.Exchange(ref handlerFailed, 1) == 0) throw new InvalidOperationException("a handler fails once"); };
        await ConnectCard();

        // Distinct MSeq and TSeq values, so the ack can be checked for echoing each one.
        var request = MessageBaseHelper.PackMessage(new GetWindowsCredentialsResponse { MessageType = (int)SerenityMessageType.GetWindowsCredentialsResponse, MSeq = 41, TSeq = 42, Status = 0 });
        card.SendPacket(DeviceEndpointType.BRIRETOEndpoint, request);

        await Wait.For(() => card.ReceivedPayloads.Select(MessageBaseHelper.UnpackMessage<GetWindowsCredentialsResponseAck>).Any(x => x.MessageType == (int)SerenityMessageType.GetWindowsCredentialsResponseAck), 10);
        var ack = card.ReceivedPayloads.Select(MessageBaseHelper.UnpackMessage<GetWindowsCredentialsResponseAck>).Single(x => x.MessageType == (int)SerenityMessageType.GetWindowsCredentialsResponseAck);
        Assert.Equal((41, 42, (int)GarraNorAckType.Ok), (ack.MSeq, ack.TSeq, ack.Status));
        // Gives a repeated delivery time to show up; Single then fails if the packet came twice.
        await Task.Delay(1500);
        lock (packets)
        {
            Assert.Equal(request, packets.Single().Payload);
            Assert.Equal(DeviceEndpointType.BRIRETOEndpoint, packets.Single().DeviceEndpointType);
        }
    }

    [Fact]
    public async Task ARiseInTheFailureCounterIsReportedOnce()
    {
        StartClient();
        var notifications = new List<NotificationArgs>();
        client.DeviceNotification += e => { lock (notifications) notifications.Add(e); };
        // The counter is already 3 before connecting; Single below allows only one SendFailed, so
        // this starting value must raise none.
        agent.SendFailedSeq = 3;
        await ConnectCard();
        await Task.Delay(1500);

        agent.SendFailedSeq = 5;
        await Wait.For(() => { lock (notifications) return notifications.Any(x => x.NotificationType == NotificationType.SendFailed); }, 5);
        // Waits long enough to see whether the same rise is reported again.
        await Task.Delay(1500);

        lock (notifications)
        {
            Assert.Single(notifications, x => x.NotificationType == NotificationType.SendFailed);
        }
    }

    [Fact]
    public async Task AnAgentThatIsNotRunningGivesTheDefaultAnswers()
    {
        // No agent is started, so every call must fall back to its empty, false or zero answer.
        var absent = new TransferServiceImpl(new DorlaDex.Common.Loggers.SeriLog.Logger());

        Assert.Empty(await absent.GetAvailableDevices(false));
        Assert.False(absent.IsConnected(card.Address));
        Assert.False(await absent.ConnectToDevice(new ConnectionSettings { deviceAddress = card.Address }));
        Assert.Equal(0, absent.GetTXMaxFrameSize());
        Assert.False(absent.IsScanning());
    }

    [Fact]
    public async Task GetDeviceFromAddressGivesTheCardAndNoneForAnUnknownAddress()
    {
        StartClient();
        await ConnectCard();

        var device = client.GetDeviceFromAddress(card.Address);

        Assert.Equal((card.Address, card.Name, true), (device.DeviceAddress, device.DeviceName, device.IsConnected()));
        // No device has the next address.
        Assert.Null(client.GetDeviceFromAddress(card.Address + 1));
    }
}
