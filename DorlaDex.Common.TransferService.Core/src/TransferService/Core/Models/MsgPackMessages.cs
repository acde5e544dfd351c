/*
 * Defines the header types that the message classes build on, plus the discovery,
 * transaction-state, device-activation and credential messages. MessageBase holds the type code
 * and MSeq in slots 0 and 1, TransactionMessageBase adds TSeq in slot 2, and subclasses place
 * their own fields after that. MessagePackMember ids therefore double as positions in the packed
 * array. Copy constructors pass a header built by MessageBaseHelper down the chain into each
 * concrete message. The discovery classes stand outside this hierarchy: they carry no MSeq, and
 * their acks read a variable-length endpoint list from the raw payload by hand.
 */
using MsgPack;
using MsgPack.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using DorlaDex.Common.TransferService.Core;

namespace TransferService.Core.Models
{
    public class MessageBase
    {
        /// <summary>
        /// NilImplication.MemberDefault makes a nil in this slot unpack as 0 instead of failing.
        /// MSeq below follows the same rule.
        /// </summary>
        [MessagePackMember(0, Name = "MessageType", NilImplication = NilImplication.MemberDefault)]
        public int MessageType { get; set; }

        [MessagePackMember(1, Name = "MSeq", NilImplication = NilImplication.MemberDefault)]
        public int MSeq { get; set; }

        public MessageBase()
        {
        }

        /// <summary>
        /// Copies only the two header fields. Subclass constructors chain here, so a null argument
        /// throws NullReferenceException before any subclass field is set.
        /// </summary>
        public MessageBase(MessageBase messageBase)
        {
            MessageType = messageBase.MessageType;
            MSeq = messageBase.MSeq;
        }
    }

    public class TransactionMessageBase : MessageBase
    {
        [MessagePackMember(2, Name = "TSeq", NilImplication = NilImplication.MemberDefault)]
        public int TSeq { get; set; }

        public TransactionMessageBase()
        { }

        /// <summary>
        /// Taking a plain MessageBase leaves TSeq at 0. CreateTransactionMessageBase uses this
        /// overload and assigns TSeq only when incrementTSeq is true.
        /// </summary>
        public TransactionMessageBase(MessageBase messageBase) : base(messageBase)
        { }

        /// <summary>
        /// When the argument is typed TransactionMessageBase, overload resolution picks this
        /// constructor, so TSeq is copied along with the base fields. The derived message classes
        /// get their TSeq this way.
        /// </summary>
        public TransactionMessageBase(TransactionMessageBase transactionMessageBase) : base(transactionMessageBase)
        {
            TSeq = transactionMessageBase.TSeq;
        }
    }

    /// <summary>
    /// Not derived from MessageBase, so slot 1 holds Online and no sequence number is sent.
    /// </summary>
    public class GetDiscoveryEndpoint
    {
        [MessagePackMember(0, Name = "MessageType", NilImplication = NilImplication.MemberDefault)]
        public int MessageType { get; set; }

        [MessagePackMember(1, Name = "Online", NilImplication = NilImplication.MemberDefault)]
        public int Online { get; set; }
    }

    public class GetDiscoveryEndpointAck
    {
        [MessagePackMember(0, Name = "MessageType", NilImplication = NilImplication.MemberDefault)]
        public int MessageType { get; set; }

        /// <summary>
        /// Reads the payload passed in, not this object's fields. The first element is skipped as
        /// the message type, and each later element is read as an int. For [type, 3, 5, 7] the
        /// result is [3, 5, 7]. A non-list payload, or a list holding only the type, gives an empty
        /// list. Nothing here catches exceptions, so an element that is not an integer throws from
        /// AsInt32.
        /// </summary>
        public List<int> GetListEndpoints(byte[] payload)
        {
            UnpackingResult<MessagePackObject> unpackingResult = Unpacking.UnpackObject(payload);
            var endpoints = new List<int>();
            if (unpackingResult.Value.IsList)
            {
                var list = unpackingResult.Value.AsList();
                if (list.Count > 1)
                {
                    endpoints = list.Skip(1).Select(x => x.AsInt32()).ToList();
                }
            }
            return endpoints;
        }
    }

    public class GetDiscoveryEndpointVersion
    {
        [MessagePackMember(0, Name = "MessageType", NilImplication = NilImplication.MemberDefault)]
        public int MessageType { get; set; }

        [MessagePackMember(1, Name = "Online", NilImplication = NilImplication.MemberDefault)]
        public int Online { get; set; }

        [MessagePackMember(2, Name = "Version", NilImplication = NilImplication.MemberDefault)]
        public int Version { get; set; }
    }

    public class GetDiscoveryEndpointVersionAck
    {
        [MessagePackMember(0, Name = "MessageType", NilImplication = NilImplication.MemberDefault)]
        public int MessageType { get; set; }

        [MessagePackMember(1, Name = "Version", NilImplication = NilImplication.MemberDefault)]
        public int Version { get; set; }

        /// <summary>
        /// Works like GetDiscoveryEndpointAck.GetListEndpoints, but skips two leading elements, the
        /// type and the version. For example, [type, 2, 8, 9] gives [8, 9], and a list of two or
        /// fewer elements gives an empty list.
        /// </summary>
        public List<int> GetListEndpoints(byte[] payload)
        {
            UnpackingResult<MessagePackObject> unpackingResult = Unpacking.UnpackObject(payload);
            var endpoints = new List<int>();
            if (unpackingResult.Value.IsList)
            {
                var list = unpackingResult.Value.AsList();
                if (list.Count > 2)
                {
                    endpoints = list.Skip(2).Select(x => x.AsInt32()).ToList();
                }
            }
            return endpoints;
        }
    }

    /// <summary>
    /// Header only: it packs to three slots, type code, MSeq and TSeq, and
    /// DemoMessage.CreateGetTransactionState builds it.
    /// </summary>
    public class GetTransactionState : TransactionMessageBase
    {
        public GetTransactionState()
        {
        }

        public GetTransactionState(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    /// <summary>
    /// Status, Online and Progress follow the header in slots 3 to 5. Each one unpacks as 0 when
    /// its slot is nil.
    /// </summary>
    public class GetTransactionStateAck : TransactionMessageBase
    {
        [MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
        public int Status { get; set; }

        [MessagePackMember(4, Name = "Online", NilImplication = NilImplication.MemberDefault)]
        public int Online { get; set; }

        [MessagePackMember(5, Name = "Progress", NilImplication = NilImplication.MemberDefault)]
        public int Progress { get; set; }

        public GetTransactionStateAck()
        {
        }

        public GetTransactionStateAck(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    /// <summary>
    /// Header only. The activation request carries no fields of its own beyond type code, MSeq and
    /// TSeq.
    /// </summary>
    public class DeviceActivation : TransactionMessageBase
    {
        public DeviceActivation()
        {
        }

        public DeviceActivation(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }
    /// <summary>
    /// This type and the next two share one layout, with Status in slot 3. The same bytes unpack
    /// into any of them, and only the type code in slot 0 tells them apart.
    /// </summary>
    public class DeviceActivationAck : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public DeviceActivationAck()
        {
        }

        public DeviceActivationAck(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    public class DeviceActivationResponse : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public DeviceActivationResponse()
        {
        }

        public DeviceActivationResponse(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    public class DeviceActivationResponseAck : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public DeviceActivationResponseAck()
        {
        }

        public DeviceActivationResponseAck(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    /// <summary>
    /// PublicKey, ResourceURI and LastLogonAttempt fill slots 3 to 5. LastLogonAttempt is kept as a
    /// string, not parsed as a time.
    /// </summary>
    public class GetWindowsCredentials : TransactionMessageBase
    {
        [MessagePackMember(3, Name = "PublicKey", NilImplication = NilImplication.MemberDefault)]
        public byte[] PublicKey { get; set; }

        [MessagePackMember(4, Name = "ResourceURI", NilImplication = NilImplication.MemberDefault)]
        public string ResourceURI { get; set; }

        [MessagePackMember(5, Name = "LastLogonAttempt", NilImplication = NilImplication.MemberDefault)]
        public string LastLogonAttempt { get; set; }

        public GetWindowsCredentials()
        {
        }

        public GetWindowsCredentials(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    /// <summary>
    /// Matches the first five slots of GetWindowsCredentials but has no LastLogonAttempt.
    /// MessageBaseHelper.UnpackMessage trims a longer reply to the slots its target type declares.
    /// So a GetWindowsCredentials packet read as this type keeps slots 0 to 4 and drops the sixth.
    /// </summary>
    public class GetOfflineWindowsCredentials : TransactionMessageBase
    {
        [MessagePackMember(3, Name = "PublicKey", NilImplication = NilImplication.MemberDefault)]
        public byte[] PublicKey { get; set; }

        [MessagePackMember(4, Name = "ResourceURI", NilImplication = NilImplication.MemberDefault)]
        public string ResourceURI { get; set; }

        public GetOfflineWindowsCredentials()
        {
        }

        public GetOfflineWindowsCredentials(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    public class GetWindowsCredentialsAck : TransactionMessageBase
    {
        [MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
        public int Status { get; set; }

        public GetWindowsCredentialsAck()
        {
        }

        public GetWindowsCredentialsAck(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    /// <summary>
    /// EncryptedPassword is carried as opaque bytes in slot 4, and nothing here decrypts it.
    /// </summary>
    public class GetWindowsCredentialsResponse : TransactionMessageBase
    {
        [MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
        public int Status { get; set; }

        [MessagePackMember(4, Name = "EncryptedPassword", NilImplication = NilImplication.MemberDefault)]
        public byte[] EncryptedPassword { get; set; }

        public GetWindowsCredentialsResponse()
        {
        }

        public GetWindowsCredentialsResponse(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    public class GetWindowsCredentialsResponseAck : TransactionMessageBase
    {
        [MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
        public int Status { get; set; }

        public GetWindowsCredentialsResponseAck()
        {
        }

        public GetWindowsCredentialsResponseAck(TransactionMessageBase messageBase) : base(messageBase)
        {
        }

    }

    /// <summary>
    /// The slot order differs from GetWindowsCredentialsResponse: here ResourceURI is slot 3 and
    /// EncryptedPassword is slot 4.
    /// </summary>
    public class SetWindowsCredentials : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public string ResourceURI { get; set; }

        [MessagePackMember(4)]
        public byte[] EncryptedPassword { get; set; }

        public SetWindowsCredentials()
        {
        }

        public SetWindowsCredentials(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    public class SetWindowsCredentialsAck : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public SetWindowsCredentialsAck()
        {
        }

        public SetWindowsCredentialsAck(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    public class SetWindowsCredentialsResponse : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public SetWindowsCredentialsResponse()
        {
        }

        public SetWindowsCredentialsResponse(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    public class SetWindowsCredentialsResponseAck : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public SetWindowsCredentialsResponseAck()
        {
        }

        public SetWindowsCredentialsResponseAck(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    /// <summary>
    /// PublicKey in slot 3 and ResourceURI in slot 4 match GetOfflineWindowsCredentials slot for
    /// slot. On the wire the two differ only by type code.
    /// </summary>
    public class GetOAuth2Credentials : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public byte[] PublicKey { get; set; }

        [MessagePackMember(4)]
        public string ResourceURI { get; set; }

        public GetOAuth2Credentials()
        {
        }

        public GetOAuth2Credentials(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    /// <summary>
    /// Status sits in slot 3, like the other acks, so a reply with a nil or absent status field
    /// reads as 0 only where NilImplication is set. Here no NilImplication is given, so the
    /// attribute's own handling applies.
    /// </summary>
    public class GetOAuth2CredentialsAck : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public GetOAuth2CredentialsAck()
        {
        }

        public GetOAuth2CredentialsAck(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }
}
