// Stand-in for Windows.Storage.Streams (IBuffer, DataReader) and
// Windows.Security.Cryptography.CryptographicBuffer: a buffer is a byte array.
namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal class Buffer : IBuffer
    {
        public Buffer(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }

        public uint Length => (uint)Data.Length;
    }

    public class DataReader
    {
        private readonly byte[] data;
        private int position;

        private DataReader(byte[] data)
        {
            this.data = data;
        }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            // Only this stub's own Buffer is accepted: any other IBuffer throws an invalid cast,
            // where Windows reads any buffer.
            return new DataReader(((Buffer)buffer).Data);
        }

        public void ReadBytes(byte[] value)
        {
            Array.Copy(data, position, value, 0, value.Length);
            position += value.Length;
        }
    }
}

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static Windows.Storage.Streams.IBuffer CreateFromByteArray(byte[] value)
        {
            return new Windows.Storage.Streams.Buffer((byte[])value.Clone());
        }
    }
}
