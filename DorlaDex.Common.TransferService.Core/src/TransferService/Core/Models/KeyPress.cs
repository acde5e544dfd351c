using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// Derives from MessageBase, whose members end at 1, so the key code sits at member 2.
    /// </summary>
    public class KeyPress : MessageBase
    {
        /// <summary>
        /// The 'Key' property. (See KEY PRESS CODES)
        /// </summary>
        [MessagePackMember(2)]
        public int Key { get; set; }

        public KeyPress()
        {
        }

        /// <summary>
        /// Copies the plain header from an existing message.
        /// </summary>
        public KeyPress(MessageBase messageBase) : base(messageBase)
        {
        }
    }
}
