using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// ChangePINResponse TYPE = 89
    /// </summary>
    public class ChangePINResponse : TransactionMessageBase
    {
        /// <summary>
        /// The 'Status' property. (See STATUS CODES)
        /// </summary>
        [MessagePackMember(3)]
        public int Status { get; set; }

        
        /// <summary>
        /// Required so the serializer can build the response when decoding.
        /// </summary>
        public ChangePINResponse()
        {
        }

        /// <summary>
        /// Reuses the request's header so the reply pairs with it.
        /// </summary>
        public ChangePINResponse(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }
}
