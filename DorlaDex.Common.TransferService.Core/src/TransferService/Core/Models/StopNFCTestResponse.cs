/*
 * Status-only reply at key 3 with the same layout as StartNFCTestResponse; a nil Status unpacks as
 * 0.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// StopNFCTestResponse message
    /// </summary>
    public class StopNFCTestResponse : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property.
        /// </summary>
        [MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
        public int Status { get; set; }

        /// <summary>
        /// Explicit parameterless constructor, needed because the base-message constructor below
        /// would otherwise hide it.
        /// </summary>
        public StopNFCTestResponse()
        {

        }

        public StopNFCTestResponse(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
