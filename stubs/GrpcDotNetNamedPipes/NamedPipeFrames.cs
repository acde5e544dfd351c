// Part of the GrpcDotNetNamedPipes stand-in: each part of a call travels as a 4-byte
// little-endian length and then that many bytes.
using System.Buffers.Binary;
using System.Text;

namespace GrpcDotNetNamedPipes
{
    internal static class NamedPipeFrames
    {
        public static async Task WriteAsync(Stream stream, byte[] data)
        {
            var length = new byte[4];
            BinaryPrimitives.WriteInt32LittleEndian(length, data.Length);
            await stream.WriteAsync(length);
            await stream.WriteAsync(data);
            await stream.FlushAsync();
        }

        /// <summary>
        /// Null when the stream ends first.
        /// </summary>
        public static async Task<byte[]> ReadAsync(Stream stream)
        {
            var length = new byte[4];
            if (!await ReadExactlyAsync(stream, length))
            {
                return null;
            }

            var data = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
            return await ReadExactlyAsync(stream, data) ? data : null;
        }

        private static async Task<bool> ReadExactlyAsync(Stream stream, byte[] buffer)
        {
            try
            {
                await stream.ReadExactlyAsync(buffer);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public static byte[] ToBytes(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        public static string ToText(byte[] data)
        {
            return data == null ? null : Encoding.UTF8.GetString(data);
        }
    }
}
