/*
 * Card purchase request with no members beyond TransactionMessageBase; the two constructors are
 * its whole body.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CardPurchaseTransaction message
    /// </summary>
    public class CardPurchaseTransaction : TransactionMessageBase
    {
        public CardPurchaseTransaction()
        {
        }

        public CardPurchaseTransaction(TransactionMessageBase transactionMessageBase) : base(transactionMessageBase)
        {

        }
    }
}
