/*
 * PIN change request; it adds no fields and relies on TransactionMessageBase for its entire packed
 * content.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// ChangePIN TYPE = 7
    /// </summary>
    public class ChangePIN : TransactionMessageBase
    {
        public ChangePIN()
        {
        }

        public ChangePIN(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }
}
