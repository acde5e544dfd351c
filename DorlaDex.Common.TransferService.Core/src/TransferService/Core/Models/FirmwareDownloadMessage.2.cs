/*
 * Defines the firmware transfer and version query messages on the plain MessageBase header, which
 * has the type code in slot 0 and MSeq in slot 1, with any payload from slot 2 on. Each builder
 * asks MessageBaseHelper for a header that advances the shared MSeq counter. It then copies that
 * header into the concrete message and returns the MessagePack bytes.
 */
using MsgPack.Serialization;
using DorlaDex.Common.TransferService.Core.Enum;

namespace TransferService.Core.Models
{
    public class FirmwareDownloadInit : MessageBase
    {
        [MessagePackMember(2)]
        public int FileSize { get; set; }

        [MessagePackMember(3)]
        public byte[] FirmwareData { get; set; }

        public FirmwareDownloadInit()
        {
        }

        public FirmwareDownloadInit(MessageBase messageBase) : base(messageBase)
        {
        }
    }

    public class FirmwareDownload : MessageBase
    {
        [MessagePackMember(2)]
        public int ByteOffset { get; set; }

        [MessagePackMember(3)]
        public int ByteLength { get; set; }

        [MessagePackMember(4)]
        public byte[] FirmwareData { get; set; }

        public FirmwareDownload()
        {
        }

        public FirmwareDownload(MessageBase messageBase) : base(messageBase)
        {
        }
    }

    public class GetVersion : MessageBase
    {
        public GetVersion()
        {
        }

        public GetVersion(MessageBase messageBase) : base(messageBase)
        {
        }
    }

    public class GetVersionAck : MessageBase
    {
        /// <summary>
        /// NilImplication.MemberDefault lets a nil in slot 2 unpack as a null Version instead of
        /// failing.
        /// </summary>
        [MessagePackMember(2, Name = "Version", NilImplication = NilImplication.MemberDefault)]
        public string Version { get; set; }

        public GetVersionAck()
        {
        }

        public GetVersionAck(MessageBase messageBase) : base(messageBase)
        {
        }
    }

    public static class FirmwareDownloadMessage
    {
        public static byte[] CreateFirmwareDownloadInit(int fileSize, byte[] firmwareData)
        {
            // The type code here is a fixed literal, while CreateFirmwareDownload takes its type
            // from the command enum.
            int messageType = 1000;
            var messageBase = MessageBaseHelper.CreateMessageBase(messageType, true);

            var request = new FirmwareDownloadInit(messageBase)
            {
                FileSize = fileSize,
                FirmwareData = firmwareData
            };

            return MessageBaseHelper.PackMessage(request);
        }

        public static byte[] CreateFirmwareDownload(FirmwareDownloadCommandType commandType, int byteOffset, byte[] firmwareData)
        {
            var messageBase = MessageBaseHelper.CreateMessageBase((ushort)commandType, true);
            // ByteLength is derived from the chunk itself. For example, a 512-byte chunk sent at
            // offset 1024 packs ByteOffset 1024 and ByteLength 512. A null chunk throws at
            // firmwareData.Length before anything is packed.
            var request = new FirmwareDownload(messageBase)
            {
                ByteOffset = byteOffset,
                ByteLength = firmwareData.Length,
                FirmwareData = firmwareData
            };

            return MessageBaseHelper.PackMessage(request);
        }

        public static byte[] CreateGetVersions()
        {
            int messageType = 1002;
            var messageBase = MessageBaseHelper.CreateMessageBase(messageType, true);
            // GetVersion has no fields of its own, so the packed array holds only the type code
            // and MSeq.
            var request = new GetVersion(messageBase);

            return MessageBaseHelper.PackMessage(request);
        }
    }
}
