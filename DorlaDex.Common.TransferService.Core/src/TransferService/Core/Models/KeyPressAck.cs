using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// KeyPress TYPE = 15361
    /// </summary>
    public class KeyPressAck : MessageBase
    {
        /// <summary>
        /// The 'Status' property.
        /// </summary>
        [MessagePackMember(2)]
        public int Status { get; set; }
    }
}
