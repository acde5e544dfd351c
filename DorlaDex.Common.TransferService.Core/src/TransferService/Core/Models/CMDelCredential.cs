/*
 * Request that adds a single resource URI, at MessagePack key 3, to the fields
 * TransactionMessageBase supplies.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMDelCredential
    /// </summary>
    public class CMDelCredential : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public string ResourceURI { get; set; }

        public CMDelCredential()
        {
        }

        public CMDelCredential(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
