using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMGetCredentialResponse
    /// </summary>
    public class CMGetCredentialResponse : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
        public int Status { get; set; }

        /// <summary>
        /// The 'EncryptedPassword' property.
        /// </summary>
        [MessagePackMember(4, Name = "EncryptedPassword", NilImplication = NilImplication.MemberDefault)]
        public byte[] EncryptedPassword { get; set; }

        /// <summary>
        /// For unpacking; a nil EncryptedPassword decodes as null, so check before use.
        /// </summary>
        public CMGetCredentialResponse()
        {
        }

        /// <summary>
        /// Copies the request header into the reply.
        /// </summary>
        public CMGetCredentialResponse(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
