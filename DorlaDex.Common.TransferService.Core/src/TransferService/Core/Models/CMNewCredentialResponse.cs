using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMNewCredentialResponse
    /// </summary>
    public class CMNewCredentialResponse : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }

        /// <summary>
        /// Used by the serializer on decode.
        /// </summary>
        public CMNewCredentialResponse()
        {
        }

        /// <summary>
        /// Copies the request header into the reply.
        /// </summary>
        public CMNewCredentialResponse(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
