/*
 * Transaction message that adds only an integer Status, serialised by MsgPack at member index 3;
 * Status starts at 0.
 */
using MsgPack.Serialization;
using TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class ExportPublicKeyAck : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public ExportPublicKeyAck() { }
        public ExportPublicKeyAck(TransactionMessageBase messageBase) : base(messageBase) { }
    }
}
