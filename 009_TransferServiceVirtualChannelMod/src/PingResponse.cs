using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class PingResponse : VirtualChannelMessageBase
    {

        public PingResponse()
            : base(Enum.MessageType.PingResponse)
        {
        }
        /// <summary>
        /// Version text reported by the responding side.
        /// </summary>
        public string version { get; set; }
    }
}
