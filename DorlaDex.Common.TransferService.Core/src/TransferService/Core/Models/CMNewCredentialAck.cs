using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMNewCredentialAck
    /// </summary>
    public class CMNewCredentialAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }
    }
}
