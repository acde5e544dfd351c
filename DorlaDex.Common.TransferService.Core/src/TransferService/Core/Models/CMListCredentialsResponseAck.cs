/*
 * Acknowledgement holding only a Status at key 3; a nil Status unpacks as 0 because of
 * MemberDefault, and Name matters only in map-based packing.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// CMListCredentialsResponseAck
    /// </summary>
    public class CMListCredentialsResponseAck : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
        public int Status { get; set; }

        /// <summary>
        /// Keeps a parameterless constructor alongside the one taking a base message.
        /// </summary>
        public CMListCredentialsResponseAck()
        {

        }

        public CMListCredentialsResponseAck(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
