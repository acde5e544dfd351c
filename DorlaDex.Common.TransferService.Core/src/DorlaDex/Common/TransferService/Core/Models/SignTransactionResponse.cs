/*
 * Transaction message whose only addition is an integer Status at MsgPack index 3, with no key or
 * address field.
 */
using MsgPack.Serialization;
using TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class SignTransactionResponse : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }
        public SignTransactionResponse() { }
        public SignTransactionResponse(TransactionMessageBase messageBase) : base(messageBase) { }
    }
}
