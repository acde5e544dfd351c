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

        /// <summary>
        /// The wallet address the device answers with; a missing or nil address deserialises as
        /// null.
        /// </summary>
        [MessagePackMember(4, Name = "WalletAddress", NilImplication = NilImplication.Null)]
        public string WalletAddress { get; set; }

        public GetWalletAddressResponse() { }
        public GetWalletAddressResponse(TransactionMessageBase messageBase) : base(messageBase) { }
    }
}
