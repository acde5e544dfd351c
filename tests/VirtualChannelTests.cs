/*
 * Drives VirtualChannelImpl against a peer acting as the remote end. Each test opens the channel
 * in the constructor, has the channel send requests, reads them at the peer and sends replies
 * back. Replies are matched to the waiting call by ContextId, which Answer copies from the
 * request, so the order of replies does not matter. A reply with ContextId -1 arrives unrequested
 * and is raised as a notification.
 */
using DorlaDex.Common.TransferService.VirtualChannel;
using TransferService.VirtualChannel.Models.Models;
using Xunit;

/// <summary>
/// VirtualChannelImpl over the WtsApi32 stand-in, with the example's peer as the remote end.
/// </summary>
public class VirtualChannelTests : IDisposable
{
    private readonly VirtualChannelPeer peer = new VirtualChannelPeer();
    private readonly VirtualChannelImpl channel = new VirtualChannelImpl(new DorlaDex.Common.Loggers.SeriLog.Logger());

    public VirtualChannelTests()
    {
        channel.OpenChannel();
        // Fails the test if the peer sees no connection within ten seconds.
        Assert.True(peer.WaitForConnectionAsync().Wait(10000), "the channel did not open");
    }

    public void Dispose()
    {
        channel.closing = true;
        channel.CloseChannel();
        peer.Dispose();
    }

    private async Task Answer(VirtualChannelMessageBase request, VirtualChannelMessageBase reply)
    {
        // The copied ContextId is what lets the channel match this reply to the task waiting for
        // it.
        reply.ContextId = request.ContextId;
        reply.Success = true;
        await peer.SendAsync(reply);
    }

    [Fact]
    public async Task ARequestGetsTheReplyWithItsOwnContextId()
    {
        var unpair = channel.UnpairDevice(0x2CA02F000001);

        var request = await peer.ReadRequestAsync();
        Assert.Equal(TransferService.VirtualChannel.Models.Enum.MessageType.UnpairDeviceRequest, request.Type);
        Assert.Equal(0x2CA02F000001ul, Assert.IsType<UnpairDeviceRequest>(request).deviceAddress);
        await Answer(request, new UnpairDeviceReply());

        var reply = await unpair.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(request.ContextId, reply.ContextId);
        Assert.True(reply.Success);
    }

    [Fact]
    public async Task TwoRequestsInFlightEachGetTheirOwnReply()
    {
        var isConnected = channel.IsConnected(0x2CA02F000001);
        var ping = channel.Ping();
        var first = await peer.ReadRequestAsync();
        var second = await peer.ReadRequestAsync();

        // Replies go back in reverse order, so each task must pick its reply by ContextId rather
        // than by arrival.
        await Answer(second, new PingResponse { version = "2.0" });
        await Answer(first, new IsConnectedReply { isConnected = true });

        Assert.Equal("2.0", (await ping.WaitAsync(TimeSpan.FromSeconds(10))).version);
        Assert.True((await isConnected.WaitAsync(TimeSpan.FromSeconds(10))).isConnected);
    }

    [Fact]
    public async Task APushedPacketRaisesCheckPacketsNotification()
    {
        var pushed = new TaskCompletionSource<CheckPacketsReply>();
        // TrySetResult keeps a second push from throwing after the first has completed the task.
        channel.CheckPacketsNotification += reply => pushed.TrySetResult(reply);

        await peer.SendAsync(new CheckPacketsReply { ContextId = -1, connected = true, packets = new List<DevicePacket> { new DevicePacket { deviceAddress = 7, added = 3 } } });

        var push = await pushed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(7ul, push.packets.Single().deviceAddress);
    }
}
