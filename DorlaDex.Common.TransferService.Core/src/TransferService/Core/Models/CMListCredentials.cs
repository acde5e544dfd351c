/*
 * Request carrying one resource URI at MessagePack key 3, alongside the fields
 * TransactionMessageBase defines.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    public class CMListCredentials : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public string ResourceURI { get; set; }

        public CMListCredentials()
        {
        }

        public CMListCredentials(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
