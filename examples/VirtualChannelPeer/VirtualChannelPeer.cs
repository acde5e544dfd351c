// The remote end of the RDP virtual channel, as the WtsApi32 stand-in carries it: listens on the
// pipe named after the channel, reads the requests VirtualChannelImpl writes, and sends replies
// and pushes framed as VirtualChannelImpl reads them (4-byte length, then UTF-8 JSON).
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Text;
using Newtonsoft.Json;
using TransferService.VirtualChannel.Models.Models;

public sealed class VirtualChannelPeer : IDisposable
{
    private readonly NamedPipeServerStream pipe = new NamedPipeServerStream(VirtualChannelMessageBaseHelper.ChannelName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

    public Task WaitForConnectionAsync()
    {
        return pipe.WaitForConnectionAsync();
    }

    public async Task<VirtualChannelMessageBase> ReadRequestAsync()
    {
        var length = new byte[4];
        await pipe.ReadExactlyAsync(length);
        var json = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
        await pipe.ReadExactlyAsync(json);
        return VirtualChannelMessageBaseHelper.GetMessageFromType(Encoding.UTF8.GetString(json));
    }

    public async Task SendAsync(VirtualChannelMessageBase message)
    {
        var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
        await pipe.WriteAsync(BitConverter.GetBytes(json.Length).Concat(json).ToArray());
        await pipe.FlushAsync();
    }

    public void Dispose()
    {
        pipe.Dispose();
    }
}
