/*
 * Response with a Status at key 3 followed by four byte arrays at keys 4 to 7; the class only
 * stores them, and any array left null is packed as nil.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// GetOAuth2CredentialsResponse TYPE = 84
    /// </summary>
    public class GetOAuth2CredentialsResponse : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }

        /// <summary>
        /// Keys 4 through 7 must keep their numbers, since reordering them shifts which field each
        /// packed value lands in.
        /// </summary>
        [MessagePackMember(4)]
        public byte[] EncryptedOTPPassword { get; set; }

        [MessagePackMember(5)]
        public byte[] EncryptedPassword { get; set; }

        [MessagePackMember(6)]
        public byte[] GarraNorId { get; set; }

        [MessagePackMember(7)]
        public byte[] OAuthCredentialSet { get; set; }

        public GetOAuth2CredentialsResponse()
        {
        }

        public GetOAuth2CredentialsResponse(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }
}
