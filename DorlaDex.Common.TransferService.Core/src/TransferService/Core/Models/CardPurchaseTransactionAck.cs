using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CardPurchaseTransactionAck message
    /// </summary>
    public class CardPurchaseTransactionAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property.
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }

        /// <summary>
        /// Lacks a header-copying constructor, so the caller must fill in the header fields itself.
        /// </summary>
        public CardPurchaseTransactionAck()
        {
        }

    }
}
