using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// Set Time request: the local time as ASCII yyyyMMddHHmmss bytes.
    /// </summary>
    public class SetTime : TransactionMessageBase
    {
        /// <summary>
        /// time in ticks
        /// </summary>
        [MessagePackMember(3)]
        public byte[] DateTime { get; set; }

        public SetTime()
        {
        }

        /// <summary>
        /// Header comes from an existing message; the time bytes are set afterwards.
        /// </summary>
        public SetTime(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
