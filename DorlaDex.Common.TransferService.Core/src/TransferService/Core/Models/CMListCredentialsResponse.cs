using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMListCredentialsResponse
    /// </summary>
    public class CMListCredentialsResponse : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
        public int Status { get; set; }

        /// <summary>
        /// The 'ListCredentials' property.
        /// </summary>
        [MessagePackMember(4, Name = "ListCredentials", NilImplication = NilImplication.MemberDefault)]
        public string ListCredentials { get; set; }

        /// <summary>
        /// For unpacking; nil members fall back to 0 for Status and null for ListCredentials.
        /// </summary>
        public CMListCredentialsResponse()
        {
        }

        /// <summary>
        /// Copies the request header into the reply.
        /// </summary>
        public CMListCredentialsResponse(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
