/*
 * Checks the core transfer codecs by round-tripping. Message builders are packed and then unpacked
 * through MessageBaseHelper, and the control frame header, frame and packet status are packed and
 * then parsed by their byte constructors. Builders draw on static sequence counters, so a test
 * reads them right after a build to learn the values that build used. CRC checks tie the checksum
 * helpers to a known input.
 */
using DorlaDex.Common.TransferService.Core;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;
using TransferService.Core.Models;
using Xunit;

// The message builders share static sequence counters, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CoreMessageTests
{
    [Fact]
    public void BuiltMessageUnpacksToItsFieldsAndItsHeaderReadsBack()
    {
        var bytes = SerenityMessage.CreateCMGetCredential(new byte[] { 1, 2, 3 }, "Mail");
        // Read right after the build and before any other message is made, so it holds the number
        // this message carried.
        var sequence = MessageBaseHelper.MessageSequenceNumber;

        var message = MessageBaseHelper.UnpackMessage<CMGetCredential>(bytes);
        // The same bytes also unpack as the bare MessageBase, so the header fields can be read
        // without knowing the concrete type.
        var header = MessageBaseHelper.UnpackMessage<MessageBase>(bytes);

        Assert.Equal(5001, message.MessageType);
        Assert.Equal(new byte[] { 1, 2, 3 }, message.PublicKey);
        // The argument "Mail" comes back as "cm_get_mail", so the builder lowercases it and adds a
        // prefix.
        Assert.Equal("cm_get_mail", message.ResourceURI);
        Assert.Equal(MessageBaseHelper.TransactionSequenceNumber, message.TSeq);
        Assert.Equal(5001, header.MessageType);
        Assert.Equal(sequence, header.MSeq);
    }

    [Fact]
    public void AcknowledgementKeepsTheSequenceNumbersItAnswers()
    {
        var ack = MessageBaseHelper.UnpackMessage<ChangePINResponseAck>(SerenityMessage.CreateChangePINResponseAck(7, 3, 0));

        Assert.Equal(4113, ack.MessageType);
        Assert.Equal(7, ack.MSeq);
        Assert.Equal(3, ack.TSeq);
    }

    [Fact]
    public void UnreadableBytesGiveNoMessage()
    {
        Assert.Null(MessageBaseHelper.UnpackMessage<GetTransactionStateAck>(new byte[] { 0xC1, 0x00 }));
        // A valid message cut to its first three bytes also unpacks to null rather than to a
        // partly filled object.
        Assert.Null(MessageBaseHelper.UnpackMessage<GetTransactionStateAck>(SerenityMessage.CreateGetTransactionState().Take(3).ToArray()));
        Assert.Empty(MessageBaseHelper.UnpackRawMessage(new byte[] { 0x05 }));
    }

    [Fact]
    public void ControlFrameHeaderPacksAndParsesBack()
    {
        var header = new ControlFrameHeader { EndpointType = DeviceEndpointType.Info, PacketLength = 300, PacketCRC32 = 0xCBF43926 };

        var parsed = new ControlFrameHeader(header.Pack());

        // Seven bytes: the endpoint type, then the length 300 as 0x012C high byte first, then the
        // CRC high byte first.
        Assert.Equal(new byte[] { (byte)DeviceEndpointType.Info, 0x01, 0x2C, 0xCB, 0xF4, 0x39, 0x26 }, header.Pack());
        Assert.Equal(DeviceEndpointType.Info, parsed.EndpointType);
        Assert.Equal(300, parsed.PacketLength);
        Assert.Equal(0xCBF43926u, parsed.PacketCRC32);
        Assert.Equal(0, new ControlFrameHeader(new byte[6]).PacketLength);
    }

    [Fact]
    public void FramePacksAndParsesBack()
    {
        var frame = new Frame(new Frame { FrameId = 2, PacketId = 9, FrameData = new byte[] { 7, 8 } }.Pack());

        Assert.Equal(2, frame.FrameId);
        Assert.Equal(9, frame.PacketId);
        Assert.Equal(new byte[] { 7, 8 }, frame.FrameData);
    }

    [Fact]
    public void PacketStatusCarriesTheMissingFrames()
    {
        var status = new PacketStatus { Status = PacketStatusType.Incomplete, PacketId = 4, BitmapData = new byte[] { 0b0000_0101, 0b1000_0000 } };

        var parsed = new PacketStatus(1, status.Pack());

        Assert.Equal(PacketStatusType.Incomplete, parsed.Status);
        Assert.Equal(4, parsed.PacketId);
        // Set bits mark missing frames, lowest bit first: bits 0 and 2 of byte 0 give frames 1 and
        // 3, and bit 7 of byte 1 is bit 15 overall, giving frame 16.
        Assert.Equal(new List<int> { 1, 3, 16 }, parsed.GetMissingFrameIds());
        Assert.Empty(new PacketStatus(1, new byte[] { 0, 4 }).GetMissingFrameIds());
    }

    [Fact]
    public void CrcCatchesAChangedByte()
    {
        var data = System.Text.Encoding.ASCII.GetBytes("123456789");

        Assert.Equal(0xCBF43926u, Utils.CalcCRC(data));
        Assert.Equal("CBF43926", Utils.CalcCRCString(data));
        // Flipping one bit in the fifth byte must change the checksum.
        data[4] ^= 1;
        Assert.NotEqual(0xCBF43926u, Utils.CalcCRC(data));
    }
}
