/*
 * Acknowledgement with a single Status field at key 3, which reads as 0 when the packed value is
 * nil.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CardPurchaseTransactionResponseAck message
    /// </summary>
    public class CardPurchaseTransactionResponseAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property.
        /// </summary>
        [MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
        public int Status { get; set; }

        /// <summary>
        /// Written out because the base-message constructor would otherwise hide the parameterless
        /// one.
        /// </summary>
        public CardPurchaseTransactionResponseAck()
        {

        }

        public CardPurchaseTransactionResponseAck(TransactionMessageBase messageBase) : base(messageBase)
        {

        }


    }
}
