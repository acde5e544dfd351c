/*
 * Transaction message carrying one integer Status at MsgPack index 3, with both constructors
 * leaving it at 0.
 */
using MsgPack.Serialization;
using TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class GetWalletAddressResponseAck : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public GetWalletAddressResponseAck() { }
        public GetWalletAddressResponseAck(TransactionMessageBase messageBase) : base(messageBase) { }
    }
}
