/*
 * Screen request on MessageBase with no fields; only constructors are declared.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    public class RequestScreen : MessageBase
    {
        public RequestScreen()
        {
        }

        public RequestScreen(MessageBase messageBase) : base(messageBase)
        {
        }
    }
}
