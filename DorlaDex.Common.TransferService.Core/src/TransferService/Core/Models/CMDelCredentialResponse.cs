using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMDelCredentialResponse
    /// </summary>
    public class CMDelCredentialResponse : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }

        /// <summary>
        /// Used by the serializer on decode.
        /// </summary>
        public CMDelCredentialResponse()
        {
        }

        /// <summary>
        /// Copies the request header into the reply.
        /// </summary>
        public CMDelCredentialResponse(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
