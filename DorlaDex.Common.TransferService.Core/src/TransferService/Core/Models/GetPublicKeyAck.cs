using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    public class GetPublicKeyAck : TransactionMessageBase
    {
        /// <summary>
        /// Key bytes come first at member 3 and status at 4, the reverse of the usual order in
        /// these acks.
        /// </summary>
        [MessagePackMember(3)]
        public byte[] PublicKey { get; set; }

        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(4)]
        public int Status { get; set; }
    }
}
