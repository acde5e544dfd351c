using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// ChangePINResponseAck TYPE = 15365
    /// </summary>
    public class ChangePINResponseAck : TransactionMessageBase
    {


        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }


        /// <summary>
        /// Needed for deserialization of an incoming ack.
        /// </summary>
        public ChangePINResponseAck()
        {
        }

        /// <summary>
        /// Copies the header of the response being acknowledged.
        /// </summary>
        public ChangePINResponseAck(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
