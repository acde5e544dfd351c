using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMSetCredentialAck
    /// </summary>
    public class CMSetCredentialAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }
    }
}
