/*
 * Adds no fields to TransactionMessageBase; its second constructor passes an existing base to the
 * base constructor.
 */
using TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class GetWalletAddress : TransactionMessageBase
    {
        public GetWalletAddress() { }
        public GetWalletAddress(TransactionMessageBase messageBase) : base(messageBase) { }
    }
}
