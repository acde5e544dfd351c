using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMGetCredentialAck
    /// </summary>
    public class CMGetCredentialAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }
    }
}
