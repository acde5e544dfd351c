using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// Request Screen Acknowledgement, returned if message is received for request open screen
    /// </summary>
    public class RequestScreenAck : MessageBase
    {

        /// <summary>
        /// MessageBase uses members 0 and 1, so the fields start at 2.
        /// </summary>
        [MessagePackMember(2)]
        public string ScreenName { get; set; }

        [MessagePackMember(3)]
        public string ScreenMessage { get; set; }
    }
}
