using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// ChangePIN TYPE = 15367
    /// </summary>
    public class ChangePINAck : TransactionMessageBase
    {
        /// <summary>
        /// Needed by the serializer when unpacking an incoming ack.
        /// </summary>
        public ChangePINAck()
        {

        }

        /// <summary>
        /// Copies the header from the message being acknowledged.
        /// </summary>
        public ChangePINAck(TransactionMessageBase messageBase) : base(messageBase)
        {

        }

        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }

        
    }
}
