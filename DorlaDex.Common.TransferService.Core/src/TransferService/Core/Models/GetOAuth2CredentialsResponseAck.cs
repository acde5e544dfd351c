using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// GetOAuth2CredentialsResponseAck TYPE = 15360
    /// </summary>
    public class GetOAuth2CredentialsResponseAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }

        /// <summary>
        /// Parameterless constructor is needed for the serializer to build an instance on unpack.
        /// </summary>
        public GetOAuth2CredentialsResponseAck()
        {
        }

        /// <summary>
        /// Takes the header from the response being acknowledged so the ack matches its
        /// transaction.
        /// </summary>
        public GetOAuth2CredentialsResponseAck(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }
}
