using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// Abstract message type for VGJ messages utilized by Transfer Service.
    /// </summary>
    public class BRIRETOMessage
    {
        /// <summary>
        /// The type number picks which model MessageData is unpacked into; a nil value decodes as
        /// 0.
        /// </summary>
        [MessagePackMember(0, Name = "MessageType", NilImplication = NilImplication.MemberDefault)]
        public int MessageType { get; set; }

        /// <summary>
        /// Holds the packed bytes of the inner message; a nil value decodes as null.
        /// </summary>
        [MessagePackMember(1, Name = "MessageData", NilImplication = NilImplication.MemberDefault)]
        public byte[] MessageData { get; set; }
    }
}
