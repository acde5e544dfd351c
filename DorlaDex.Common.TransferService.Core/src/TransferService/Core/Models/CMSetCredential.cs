/*
 * Same field layout as CMNewCredential: URI at key 3 and encrypted password bytes at key 4; a
 * property left null is packed as nil.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMSetCredential
    /// </summary>
    public class CMSetCredential : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public string ResourceURI { get; set; }

        [MessagePackMember(4)]
        public byte[] EncryptedPassword { get; set; }

        public CMSetCredential()
        {
        }

        public CMSetCredential(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
