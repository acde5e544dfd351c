using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// SetTimeAck
    /// </summary>
    public class SetTimeAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }
    }
}
