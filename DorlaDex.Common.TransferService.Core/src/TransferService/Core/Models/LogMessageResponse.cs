/*
 * Log-service reply model that adds a text Data field at MessagePack member index 2.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    public class LogMessageResponse : MessageBase
    {
        [MessagePackMember(2)]
        public string Data { get; set; }

        public LogMessageResponse()
        {
        }
    }
}
