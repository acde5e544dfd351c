using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMNewCredentialResponseAck
    /// </summary>
    public class CMNewCredentialResponseAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }

        /// <summary>
        /// Used by the serializer on decode.
        /// </summary>
        public CMNewCredentialResponseAck()
        {

        }

        /// <summary>
        /// Copies the header of the acknowledged response.
        /// </summary>
        public CMNewCredentialResponseAck(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
