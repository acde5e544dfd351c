using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMDelCredentialResponseAck
    /// </summary>
    public class CMDelCredentialResponseAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }

        /// <summary>
        /// Used by the serializer on decode.
        /// </summary>
        public CMDelCredentialResponseAck()
        {

        }

        /// <summary>
        /// Copies the header of the acknowledged response.
        /// </summary>
        public CMDelCredentialResponseAck(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
