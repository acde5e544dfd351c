using System.Collections.Concurrent;
using DorlaDex.Common.TransferService.BluetoothLE;
using DorlaDex.Common.TransferService.Core;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;
using TransferService.Core.Enum;
using TransferService.Core.Models;
using WindowsRuntime.StandIn;
using Xunit;

/// <summary>
/// The Bluetooth LE transport, as the service registers it, on the WinRT stand-in and its card.
/// </summary>
public class BluetoothLETransportTests : IDisposable
{
    /// <summary>
    /// Read from the shared card: no test here calls UseOwnCard, so the transport and the test see
    /// the same card.
    /// </summary>
    private static readonly ulong CardAddress = StandInCard.Current.Address;
    private readonly TransferServiceImpl transport = new TransferServiceImpl(new DorlaDex.Common.Loggers.SeriLog.Logger(), new ServiceConfig());
    /// <summary>
    /// Notifications arrive on other threads, and a blocking collection lets the test wait for each
    /// one with a time limit.
    /// </summary>
    private readonly BlockingCollection<PacketReceivedArgs> packets = new BlockingCollection<PacketReceivedArgs>();
    private readonly BlockingCollection<StatusReceivedArgs> statuses = new BlockingCollection<StatusReceivedArgs>();

    public BluetoothLETransportTests()
    {
        transport.PacketNotification += e => packets.Add(e);
        transport.StatusNotification += e => statuses.Add(e);
    }

    /// <summary>
    /// The wait matters because the card sends its notifications only while some handle still holds
    /// the link.
    /// </summary>
    public void Dispose()
    {
        transport.DisconnectDevice(CardAddress);
        WaitForDisconnect().Wait();
    }

    private static async Task WaitForDisconnect()
    {
        // Waits until the card's connection count is back to zero.
        await Wait.For(() => !StandInCard.Current.IsConnected, 5);
    }

    private async Task Connect()
    {
        Assert.True(await transport.ConnectToDevice(new ConnectionSettings { deviceAddress = CardAddress, maxWaitTimeSeconds = 10 }));
    }

    private PacketStatus NextStatus()
    {
        // Statuses come in the order the card sent them, because the card chains each notification
        // after the one before it.
        Assert.True(statuses.TryTake(out var status, 5000), "no status from the card");
        return status.PacketStatus;
    }

    [Fact]
    public async Task ScanningListsTheCard()
    {
        await transport.StartScanning(true);
        List<DeviceInfo> devices = new List<DeviceInfo>();
        // Polls up to 50 times, 100 ms apart (about five seconds), until the card is listed as
        // advertising.
        for (var i = 0; i < 50 && !devices.Any(x => x.Address == CardAddress && x.IsAdvertising); i++)
        {
            await Task.Delay(100);
            devices = await transport.GetAvailableDevices(false);
        }

        await transport.StopScanning();
        Assert.Contains(devices, x => x.Address == CardAddress && x.IsAdvertising && x.Name == StandInCard.Current.Name);
        // Listed because the card's IsPaired defaults to true.
        Assert.Contains(await transport.GetPairedDevices(), x => x.Address == CardAddress);
    }

    [Fact]
    public async Task ConnectSendAndDisconnect()
    {
        await Connect();
        Assert.True(transport.IsConnected(CardAddress));
        Assert.True(await transport.IsDeviceConnected(CardAddress));

        var packet = transport.GetPacket(DeviceEndpointType.Info, SerenityMessage.CreateGetDiscoveryEndpoint((int)DiscoveryEndpointType.Online));
        await transport.SendCommand(CardAddress, packet);

        // The card sends the status for the last frame before it builds its answer, so the status
        // comes first.
        Assert.Equal(PacketStatusType.Complete, NextStatus().Status);
        Assert.True(packets.TryTake(out var answer, 5000), "no answer from the card");
        Assert.Equal(DeviceEndpointType.Info, answer.DeviceEndpointType);
        // The card gives this ack only for a GetDiscoveryEndpointVersion request, so the test
        // expects the helper to build that message type.
        Assert.Equal((int)SerenityMessageType.GetDiscoveryEndpointVersionAck, MessageBaseHelper.UnpackMessage<MessageBase>(answer.Payload).MessageType);
        // The card's three default endpoints as numbers, in the order of its Endpoints list.
        Assert.Equal(new List<int> { 0, 4, 7 }, new GetDiscoveryEndpointVersionAck().GetListEndpoints(answer.Payload));

        Assert.True(transport.DisconnectDevice(CardAddress));
        await WaitForDisconnect();

        Assert.False(StandInCard.Current.IsConnected);
        Assert.False(await transport.IsDeviceConnected(CardAddress));
    }

    [Fact]
    public async Task ALostFrameIsReportedMissingAndSentAgain()
    {
        await Connect();
        var request = SerenityMessage.CreateCMGetCredential(Enumerable.Range(0, 64).Select(x => (byte)x).ToArray(), "mail");
        var packet = transport.GetPacket(DeviceEndpointType.Peripheral, request);

        transport.RequestMissingFrameTest();
        await transport.SendCommand(CardAddress, packet);

        // The test expects the first status to report frame 1 missing and the second, after the
        // resend, to be Complete.
        var first = NextStatus();
        Assert.Equal(PacketStatusType.Incomplete, first.Status);
        Assert.Equal(new List<int> { 1 }, first.GetMissingFrameIds());
        Assert.Equal(PacketStatusType.Complete, NextStatus().Status);
        // The payload list is shared, so only its newest entry belongs to this test.
        Assert.Equal(request, StandInCard.Current.ReceivedPayloads.Last());
    }

    [Fact]
    public async Task APacketWithABadCrcIsRefused()
    {
        await Connect();
        // Counted first, because earlier tests have already added payloads.
        var received = StandInCard.Current.ReceivedPayloads.Count;

        await transport.SendCommand(CardAddress, transport.GetPacket(DeviceEndpointType.Peripheral, SerenityMessage.CreateGetTransactionState(), false));

        Assert.Equal(PacketStatusType.ErrorChecksum, NextStatus().Status);
        // The card stores and answers a payload only when its status is Complete, so a checksum
        // error leaves both the list and the packet queue unchanged.
        Assert.False(packets.TryTake(out _, 500));
        Assert.Equal(received, StandInCard.Current.ReceivedPayloads.Count);
    }

    [Fact]
    public async Task TransactionStateIsAnsweredOnItsEndpointWithTheCardsState()
    {
        await Connect();
        var request = SerenityMessage.CreateGetTransactionState();

        await transport.SendCommand(CardAddress, transport.GetPacket(DeviceEndpointType.Peripheral, request));

        Assert.True(packets.TryTake(out var answer, 5000), "no answer from the card");
        var ack = MessageBaseHelper.UnpackMessage<GetTransactionStateAck>(answer.Payload);
        Assert.Equal(DeviceEndpointType.Peripheral, answer.DeviceEndpointType);
        Assert.Equal((int)SerenityMessageType.GetTransactionStateAck, ack.MessageType);
        // The card builds the ack from the unpacked request, so the test expects the request's
        // sequence number back.
        Assert.Equal(MessageBaseHelper.MessageSequenceNumber, ack.MSeq);
        // Idle is the card's default TransactionState.
        Assert.Equal((int)GarraNorAckType.Idle, ack.Status);
    }

    [Fact]
    public async Task ALostFirstFrameOfATwoFramePacketIsReportedMissing()
    {
        await Connect();
        var request = SerenityMessage.CreateCMGetCredential(new byte[4], "mail");
        var packet = transport.GetPacket(DeviceEndpointType.Peripheral, request);
        // Frame 0 carries the control header and goes outside ListFrames, so these are the two
        // data frames, and frame 1 is the first of them.
        Assert.Equal(2, packet.ListFrames.Count);

        transport.RequestMissingFrameTest();
        await transport.SendCommand(CardAddress, packet);

        Assert.Equal(new List<int> { 1 }, NextStatus().GetMissingFrameIds());
        Assert.Equal(PacketStatusType.Complete, NextStatus().Status);
        Assert.Equal(request, StandInCard.Current.ReceivedPayloads.Last());

        // Frame 70 does not fit the 64 frames of the status bitmap; the missing frames that fit are reported.
        var large = TransferServiceBase.FramePacket(DeviceEndpointType.Peripheral, 1, new byte[1800], 18);
        var receiving = new Packet { PacketId = 1, ControlFrameHeader = large.ControlFrameHeader, ListFrames = new List<Frame>() };
        // Only the status after the last frame fed is checked; by then frames 3 and 70 are the
        // only ones still missing.
        var status = large.ListFrames.Where(x => x.FrameId != 3 && x.FrameId != 70).Select(x => TransferServiceBase.AddFrame(receiving, x, 18, out _)).ToList().Last();
        Assert.Equal(new List<int> { 3 }, status.GetMissingFrameIds());
    }

    [Fact]
    public async Task PacketsSentTogetherToOneDeviceAllArrive()
    {
        await Connect();
        // Twenty 80-byte payloads, each filled with its own index, so every one can be matched in
        // the card's list.
        var requests = Enumerable.Range(0, 20).Select(x => SerenityMessage.CreateCMGetCredential(Enumerable.Repeat((byte)x, 80).ToArray(), "mail")).ToList();

        // The card reassembles one packet at a time, and a new start frame drops the packet it was
        // building, so every request arrives only if the transport sends them to the device one
        // after another.
        await Task.WhenAll(requests.Select(x => Task.Run(() => transport.SendCommand(CardAddress, transport.GetPacket(DeviceEndpointType.Peripheral, x)))));

        // Locked, as the card locks this list when it adds to it.
        await Wait.For(() => { lock (StandInCard.Current.ReceivedPayloads) return requests.All(x => StandInCard.Current.ReceivedPayloads.Any(x.SequenceEqual)); }, 10);
    }

    [Fact]
    public async Task AFirmwareFileReachesTheCardChunkByChunk()
    {
        await Connect();
        // At 128-byte chunks the card asks for 8 chunks: seven of 128 bytes reach 896, then one of
        // 104 reaches 1000 and completes Firmware.
        var file = Enumerable.Range(0, 1000).Select(x => (byte)x).ToArray();

        transport.SendCommandFirmwareDownload(CardAddress, file);

        await Wait.For(() => StandInCard.Current.Firmware?.SequenceEqual(file) == true, 10);
    }
}
