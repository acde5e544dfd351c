/*
 * Request pairing a public key (key 3) with a resource URI (key 4); the two key numbers fix the
 * field order in the packed form.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    public class CMGetCredential : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public byte[] PublicKey { get; set; }

        [MessagePackMember(4)]
        public string ResourceURI { get; set; }

        public CMGetCredential()
        {
        }

        public CMGetCredential(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
