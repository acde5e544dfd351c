using MsgPack.Serialization;
using TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class GetWalletAddressResponse : TransactionMessageBase
    {
        /// <summary>
        /// Uses the same key 3 as the acknowledgement classes, so the status travels in the same
        /// position.
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }
        public GetWalletAddressResponse() { }
        public GetWalletAddressResponse(TransactionMessageBase messageBase) : base(messageBase) { }
    }
}
