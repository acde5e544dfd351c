using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CancelTransactionAck message
    /// </summary>
    public class CancelTransactionAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property.
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }
    }
}
