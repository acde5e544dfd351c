/*
 * Cancel request that declares no fields of its own, so its packed form is whatever
 * TransactionMessageBase defines.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CancelTransaction message
    /// </summary>
    public class CancelTransaction : TransactionMessageBase
    {

    public CancelTransaction()
    {
    }

    public CancelTransaction(TransactionMessageBase messageBase) : base(messageBase)
    {
        
    }
}
}
