using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMDelCredentialAck
    /// </summary>
    public class CMDelCredentialAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }
    }
}
