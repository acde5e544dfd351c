/*
 * Transaction message with an integer Status at MsgPack index 3 and the public key bytes at index
 * 4. A missing or nil key deserialises as null.
 */
using MsgPack.Serialization;
using TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class ExportPublicKeyResponse : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        [MessagePackMember(4, Name = "PublicKey", NilImplication = NilImplication.Null)]
        public byte[] PublicKey { get; set; }

        public ExportPublicKeyResponse() { }
        public ExportPublicKeyResponse(TransactionMessageBase messageBase) : base(messageBase) { }
    }
}
