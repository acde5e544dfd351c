using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// Payload-free request that carries only the MessageBase header.
    /// </summary>
    public class RequestDeviceDetails : MessageBase
    {
        public RequestDeviceDetails()
        {
        }

        public RequestDeviceDetails(MessageBase messageBase) : base(messageBase)
        {
        }
    }
}
