/*
 * Defines requests that load keys, time and power settings onto a terminal, a reply shape with
 * status and data, and a static class of builders that pack each request. Every class here extends
 * MessageBase, so slots 0 and 1 hold the type code and MSeq and any payload starts at slot 2.
 * Builders with a payload get a header from MessageBaseHelper.CreateMessageBase with the shared
 * MSeq counter advanced. They copy it into the request type through its single constructor, set
 * the byte arrays or integers exactly as passed, and return the MessagePack bytes. Requests
 * without a payload are packed as the bare header.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// The only type here with a parameterless constructor. Status, Data and TSN follow the header
    /// in slots 2 to 4.
    /// </summary>
    public class KeyLoadingMessageResponse : MessageBase
    {
        [MessagePackMember(2)]
        public int Status { get; set; }

        [MessagePackMember(3)]
        public byte[] Data { get; set; }

        [MessagePackMember(4)]
        public string TSN { get; set; }

        public KeyLoadingMessageResponse()
        {
        }
    }

    /// <summary>
    /// PrivateKey goes in slot 2 and PublicKey in slot 3. Both are packed exactly as the caller
    /// passes them.
    /// </summary>
    public class SetPEDECDSAKeysRequest : MessageBase
    {
        [MessagePackMember(2)]
        public byte[] PrivateKey { get; set; }

        [MessagePackMember(3)]
        public byte[] PublicKey { get; set; }

        public SetPEDECDSAKeysRequest(MessageBase messageBase) : base(messageBase)
        {
        }
    }
    public class SetPEDKeySignatureRequest : MessageBase
    {
        [MessagePackMember(2)]
        public byte[] Signature { get; set; }

        public SetPEDKeySignatureRequest(MessageBase messageBase) : base(messageBase)
        {
        }
    }

    /// <summary>
    /// Shared by CreateSetGatewayPulicECDSAKey and CreateSetGatewayPulicECDSASigningKey. Only the
    /// type code in the header tells those two requests apart.
    /// </summary>
    public class SetGatewayPulicKeyRequest : MessageBase
    {
        [MessagePackMember(2)]
        public byte[] PublicKey { get; set; }

        public SetGatewayPulicKeyRequest(MessageBase messageBase) : base(messageBase)
        {
        }
    }

    public class SetManufacturePublicKeyRequest : MessageBase
    {
        [MessagePackMember(2)]
        public byte[] PublicKey { get; set; }

        public SetManufacturePublicKeyRequest(MessageBase messageBase) : base(messageBase)
        {
        }
    }

    /// <summary>
    /// The date and time travel as a raw byte buffer prepared by the caller, and nothing here
    /// encodes or checks it.
    /// </summary>
    public class SetTerminalDateTimeRequest : MessageBase
    {
        [MessagePackMember(2)]
        public byte[] DateTime { get; set; }

        public SetTerminalDateTimeRequest(MessageBase messageBase) : base(messageBase)
        {
        }
    }

    public class CreatePowerOffTerminalRequest : MessageBase
    {
        [MessagePackMember(2)]
        public int Restart { get; set; }

        public CreatePowerOffTerminalRequest(MessageBase messageBase) : base(messageBase)
        {
        }
    }

    /// <summary>
    /// Four byte arrays fill slots 2 to 5 in the order KekPart1, KekPart2, RNGKey, Rand.
    /// CreateSetPEDDesKeys maps its arguments in the same order.
    /// </summary>
    public class SetPEDDesKeysRequest : MessageBase
    {
        [MessagePackMember(2)]
        public byte[] KekPart1 { get; set; }

        [MessagePackMember(3)]
        public byte[] KekPart2 { get; set; }

        [MessagePackMember(4)]
        public byte[] RNGKey { get; set; }

        [MessagePackMember(5)]
        public byte[] Rand { get; set; }

        public SetPEDDesKeysRequest(MessageBase messageBase) : base(messageBase)
        {
        }
    }

    public static class KeyLoadingMessage
    {
        public static byte[] CreateGetSerialNumber()
        {
            int messageType = 1001;
            var messageBase = MessageBaseHelper.CreateMessageBase(messageType, true);
            // PackMessage is called with a MessageBase, so T is MessageBase and the packed array
            // holds only the two header slots, type code and MSeq.
            var packMessage = MessageBaseHelper.PackMessage(messageBase);

            return packMessage;
        }

        public static byte[] CreateSetPEDECDSAKeys(byte[] keyPrivate, byte[] keyPublic)
        {
            // The type code is passed inline, and true advances the shared MSeq.
            var messageBase = MessageBaseHelper.CreateMessageBase(1013, true);
            var request = new SetPEDECDSAKeysRequest(messageBase)
            {
                PrivateKey = keyPrivate,
                PublicKey = keyPublic
            };
            // request is typed SetPEDECDSAKeysRequest, so PackMessage<T> infers the full type and
            // packs the key slots. Holding it in a MessageBase variable would pack only the
            // header.
            var packMessage = MessageBaseHelper.PackMessage(request);

            return packMessage;
        }

        public static byte[] CreateSetPEDECDSAKeySignature(byte[] signature)
        {
            var messageBase = MessageBaseHelper.CreateMessageBase(1014, true);
            var request = new SetPEDKeySignatureRequest(messageBase)
            {
                Signature = signature
            };
            var packMessage = MessageBaseHelper.PackMessage(request);

            return packMessage;
        }

        public static byte[] CreateSetGatewayPulicECDSAKey(byte[] keyPublic)
        {
            var messageBase = MessageBaseHelper.CreateMessageBase(1015, true);
            var request = new SetGatewayPulicKeyRequest(messageBase)
            {
                PublicKey = keyPublic
            };
            var packMessage = MessageBaseHelper.PackMessage(request);

            return packMessage;
        }

        public static byte[] CreateSetGatewayPulicECDSASigningKey(byte[] keyPublic)
        {
            // Uses the same request class as the previous builder with a different type code, so
            // the payload layout is identical.
            var messageBase = MessageBaseHelper.CreateMessageBase(1016, true);
            var request = new SetGatewayPulicKeyRequest(messageBase)
            {
                PublicKey = keyPublic
            };
            var packMessage = MessageBaseHelper.PackMessage(request);

            return packMessage;
        }

        public static byte[] CreateSetManufacturePublicECDSAKey(byte[] keyPublic)
        {
            var messageBase = MessageBaseHelper.CreateMessageBase(1017, true);
            var request = new SetManufacturePublicKeyRequest(messageBase)
            {
                PublicKey = keyPublic
            };
            var packMessage = MessageBaseHelper.PackMessage(request);

            return packMessage;
        }

        public static byte[] CreateSetTerminalDateTime(byte[] dateTimeBuffer)
        {
            var messageBase = MessageBaseHelper.CreateMessageBase(1012, true);
            var request = new SetTerminalDateTimeRequest(messageBase)
            {
                DateTime = dateTimeBuffer
            };
            var packMessage = MessageBaseHelper.PackMessage(request);

            return packMessage;
        }

        public static byte[] CreatePowerOffTerminal(int restart)
        {
            // restart is copied into slot 2 unchanged. Its meaning is left to the receiver.
            var messageBase = MessageBaseHelper.CreateMessageBase(1006, true);
            var request = new CreatePowerOffTerminalRequest(messageBase)
            {
                Restart = restart
            };
            var packMessage = MessageBaseHelper.PackMessage(request);

            return packMessage;
        }

        public static byte[] CreateGetSupportedMessagesList()
        {
            int messageType = 1007;
            var messageBase = MessageBaseHelper.CreateMessageBase(messageType, true);
            // Header-only, like CreateGetSerialNumber: a two-slot array.
            var packMessage = MessageBaseHelper.PackMessage(messageBase);

            return packMessage;
        }

        public static byte[] CreateLockDevice()
        {
            int messageType = 1008;
            var messageBase = MessageBaseHelper.CreateMessageBase(messageType, true);
            // Header-only: only the type code and a fresh MSeq are sent.
            var packMessage = MessageBaseHelper.PackMessage(messageBase);

            return packMessage;
        }

        public static byte[] CreateGetFirmwareVersion()
        {
            int messageType = 1009;
            var messageBase = MessageBaseHelper.CreateMessageBase(messageType, true);
            // Header-only: the bare MessageBase is packed after MSeq advances.
            var packMessage = MessageBaseHelper.PackMessage(messageBase);

            return packMessage;
        }

        public static byte[] CreateSetPEDDesKeys(byte[] kekPart1, byte[] kekPart2, byte[] rngKey, byte[] rand)
        {
            // The arguments map one to one onto slots 2 to 5.
            var messageBase = MessageBaseHelper.CreateMessageBase(1011, true);
            var request = new SetPEDDesKeysRequest(messageBase)
            {
                KekPart1 = kekPart1,
                KekPart2 = kekPart2,
                RNGKey = rngKey,
                Rand = rand
            };
            var packMessage = MessageBaseHelper.PackMessage(request);

            return packMessage;
        }
    }
}
