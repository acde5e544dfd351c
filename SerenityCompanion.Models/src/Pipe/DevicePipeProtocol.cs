using System.Buffers.Binary;
using System.Text;

namespace SerenityCompanion.Models.Pipe;

/// <summary>
/// The companion's device pipe: each message is a 4-byte little-endian length and then that many
/// bytes of UTF-8 JSON.
/// </summary>
public static class DevicePipeProtocol
{
    public static string PipeName = "SerenityCompanionDevicePipe";

    /// <summary>
    /// Large enough for a firmware file, which travels in one message.
    /// </summary>
    public const int MaxFrameLength = 64 * 1024 * 1024;

    public static async Task WriteFrameAsync(Stream stream, byte[] payload, CancellationToken cancellationToken)
    {
        var length = new byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(length, payload.Length);
        await stream.WriteAsync(length, cancellationToken).ConfigureAwait(false);
        await stream.WriteAsync(payload, cancellationToken).ConfigureAwait(false);
        await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Null when the stream ends before a whole frame, or the length is out of range.
    /// </summary>
    public static async Task<byte[]> ReadFrameAsync(Stream stream, CancellationToken cancellationToken)
    {
        var length = new byte[4];
        if (await stream.ReadAtLeastAsync(length, 4, false, cancellationToken).ConfigureAwait(false) < 4)
        {
            return null;
        }

        var payloadLength = BinaryPrimitives.ReadInt32LittleEndian(length);
        if (payloadLength < 0 || payloadLength > MaxFrameLength)
        {
            return null;
        }

        var payload = new byte[payloadLength];
        return await stream.ReadAtLeastAsync(payload, payloadLength, false, cancellationToken).ConfigureAwait(false) < payloadLength ? null : payload;
    }

    public static byte[] ToBytes(string text)
    {
        return Encoding.UTF8.GetBytes(text);
    }

    public static string FromBytes(byte[] data)
    {
        return Encoding.UTF8.GetString(data);
    }
}
