using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMSetCredentialResponseAck
    /// </summary>
    public class CMSetCredentialResponseAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }

        /// <summary>
        /// Used by the serializer on decode.
        /// </summary>
        public CMSetCredentialResponseAck()
        {

        }

        /// <summary>
        /// Copies the header of the acknowledged response.
        /// </summary>
        public CMSetCredentialResponseAck(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
