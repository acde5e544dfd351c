using MsgPack.Serialization;


namespace TransferService.Core.Models
{
    /// <summary>
    /// SetIdleOffTime TYPE = 34
    /// </summary>
    public class SetIdleOffTime : TransactionMessageBase
    {
        /// <summary>
        /// The number of seconds to set the idle off timer
        /// </summary>
        [MessagePackMember(3)]
        public int IdleSeconds { get; set; }

        public SetIdleOffTime()
        {
        }

        /// <summary>
        /// Only a header-copying constructor exists, so this type is built for sending, not
        /// decoded.
        /// </summary>
        public SetIdleOffTime(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }
}
