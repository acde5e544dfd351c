using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMSetCredentialResponse
    /// </summary>
    public class CMSetCredentialResponse : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }

        /// <summary>
        /// Used by the serializer on decode.
        /// </summary>
        public CMSetCredentialResponse()
        {
        }

        /// <summary>
        /// Copies the request header into the reply.
        /// </summary>
        public CMSetCredentialResponse(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
