using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMListCredentialsAck
    /// </summary>
    public class CMListCredentialsAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }
    }
}
