using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// Payload-free request that carries only the MessageBase header.
    /// </summary>
    public class RequestPowerDetails : MessageBase
    {
        public RequestPowerDetails()
        {
        }

        public RequestPowerDetails(MessageBase messageBase) : base(messageBase)
        {
        }
    }
}
