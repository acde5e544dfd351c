using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// Has no parameterless constructor, so it can be packed for sending but the serializer cannot
    /// build it on unpack.
    /// </summary>
    public class SetTime : TransactionMessageBase
    {
        /// <summary>
        /// time in ticks
        /// </summary>
        [MessagePackMember(3)]
        public byte[] DateTime { get; set; }

        /// <summary>
        /// Header comes from an existing message; the time bytes are set afterwards.
        /// </summary>
        public SetTime(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
