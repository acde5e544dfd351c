/*
 * Request carrying a resource URI at key 3 and an encrypted password as raw bytes at key 4; the
 * class holds the bytes as given and does no encryption itself.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMNewCredential
    /// </summary>
    public class CMNewCredential : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public string ResourceURI { get; set; }

        [MessagePackMember(4)]
        public byte[] EncryptedPassword { get; set; }

        public CMNewCredential()
        {
        }

        public CMNewCredential(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
