/*
 * Transaction message carrying one integer Status at MsgPack index 3, with both constructors
 * leaving it at 0.
 */
using MsgPack.Serialization;
using TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class ExportPrivateKeyResponseAck : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public ExportPrivateKeyResponseAck() { }
        public ExportPrivateKeyResponseAck(TransactionMessageBase messageBase) : base(messageBase) { }
    }
}
