using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// SetIdleOffTimeAck
    /// </summary>
    public class SetIdleOffTimeAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }
    }
}
