// Stand-in for the Remote Desktop Services virtual-channel API of wtsapi32.dll (the four
// WTSVirtualChannel* calls). The channel is carried over a local named pipe named after the
// channel, on which a peer plays the remote end: it listens on the pipe, and the open connects to
// it. Each write reaches the peer as one message, a 4-byte little-endian length and then the bytes,
// as a virtual channel delivers each write whole; the bytes the peer writes are what reads return.
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO.Pipes;

namespace DorlaDex.Common.TransferService.VirtualChannel
{
    public static class WtsApi32
    {
        private const int OpenTimeoutMs = 5000;

        private static readonly ConcurrentDictionary<IntPtr, Channel> Channels = new ConcurrentDictionary<IntPtr, Channel>();
        private static long lastHandle;

        private class Channel
        {
            public NamedPipeClientStream Pipe;
            public byte[] ReadBuffer = new byte[4096];
            public Task<int> PendingRead;
        }

        /// <summary>
        /// Zero when no peer listens on the channel's pipe.
        /// </summary>
        public static IntPtr WTSVirtualChannelOpenEx(uint sessionId, string virtualName, uint flags)
        {
            var pipe = new NamedPipeClientStream(".", virtualName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                pipe.Connect(OpenTimeoutMs);
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                pipe.Dispose();
                return IntPtr.Zero;
            }

            var handle = (IntPtr)Interlocked.Increment(ref lastHandle);
            Channels[handle] = new Channel { Pipe = pipe };
            return handle;
        }

        /// <summary>
        /// Waits up to timeout milliseconds for bytes; false when none came or the channel is
        /// closed. A read that times out goes on, and its bytes are returned by the next call.
        /// </summary>
        public static bool WTSVirtualChannelRead(IntPtr channelHandle, uint timeout, byte[] buffer, int bufferSize, ref int bytesRead)
        {
            bytesRead = 0;
            if (!Channels.TryGetValue(channelHandle, out var channel))
            {
                return false;
            }

            try
            {
                channel.PendingRead ??= channel.Pipe.ReadAsync(channel.ReadBuffer, 0, Math.Min(bufferSize, channel.ReadBuffer.Length));
                if (!channel.PendingRead.Wait((int)timeout))
                {
                    return false;
                }

                bytesRead = channel.PendingRead.Result;
                channel.PendingRead = null;
                Buffer.BlockCopy(channel.ReadBuffer, 0, buffer, 0, bytesRead);
                return bytesRead > 0;
            }
            catch (AggregateException)
            {
                channel.PendingRead = null;
                return false;
            }
        }

        public static bool WTSVirtualChannelWrite(IntPtr channelHandle, byte[] buffer, int length, out int bytesWritten)
        {
            bytesWritten = 0;
            if (!Channels.TryGetValue(channelHandle, out var channel))
            {
                return false;
            }

            try
            {
                var message = new byte[4 + length];
                BinaryPrimitives.WriteInt32LittleEndian(message, length);
                Buffer.BlockCopy(buffer, 0, message, 4, length);
                channel.Pipe.Write(message, 0, message.Length);
                channel.Pipe.Flush();
                bytesWritten = length;
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public static bool WTSVirtualChannelClose(IntPtr channelHandle)
        {
            if (!Channels.TryRemove(channelHandle, out var channel))
            {
                return false;
            }

            channel.Pipe.Dispose();
            return true;
        }
    }
}
