using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CardPurchaseTransactionResponse TYPE = 81
    /// </summary>
    public class CardPurchaseTransactionResponse : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
        public int Status { get; set; }

        /// <summary>
        /// The 'Keys' property.
        /// </summary>
        [MessagePackMember(4, Name = "Keys", NilImplication = NilImplication.MemberDefault)]
        public byte[] Keys { get; set; }


        /// <summary>
        /// Used by the serializer; with MemberDefault, nil Status decodes as 0 and nil Keys as
        /// null.
        /// </summary>
        public CardPurchaseTransactionResponse()
        {
        }

        /// <summary>
        /// Copies the request header so the response stays tied to its transaction.
        /// </summary>
        public CardPurchaseTransactionResponse(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
