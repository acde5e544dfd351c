/*
 * Request tagged ShowWindowRequest that picks the window by a ShowWindowType value, which holds 0
 * unless the sender sets it.
 */
using System;
using TransferService.VirtualChannel.Models.Enum;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class ShowWindowRequest : VirtualChannelMessageBase
    {
        public ShowWindowRequest()
            : base(Enum.MessageType.ShowWindowRequest)
        {
        }

        public ShowWindowType WindowType { get; set; }
    }
}
