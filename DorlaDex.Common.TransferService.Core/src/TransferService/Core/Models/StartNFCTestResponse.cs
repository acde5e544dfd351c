/*
 * Reply to the start request carrying only Status at key 3, read as 0 when nil; the Name setting
 * takes effect only under map-based packing.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// StartNFCTestResponse message
    /// </summary>
    public class StartNFCTestResponse : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property.
        /// </summary>
        [MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
        public int Status { get; set; }

        public StartNFCTestResponse()
        {

        }

        public StartNFCTestResponse(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
