/*
 * Public-key request that carries no fields beyond those TransactionMessageBase defines.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    public class GetPublicKey : TransactionMessageBase
    {
        public GetPublicKey()
        {
        }

        public GetPublicKey(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }
}
