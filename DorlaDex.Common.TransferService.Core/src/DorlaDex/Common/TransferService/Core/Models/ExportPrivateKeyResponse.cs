/*
 * Transaction message with an integer Status at MsgPack index 3 and the private key bytes at index
 * 4. A missing or nil key deserialises as null.
 */
using MsgPack.Serialization;
using TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class ExportPrivateKeyResponse : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        [MessagePackMember(4, Name = "PrivateKey", NilImplication = NilImplication.Null)]
        public byte[] PrivateKey { get; set; }

        public ExportPrivateKeyResponse() { }
        public ExportPrivateKeyResponse(TransactionMessageBase messageBase) : base(messageBase) { }
    }
}
