/*
 * Request tagged ChangePinRequest that names only a deviceAddress; it holds no pin value of its
 * own.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class ChangePinRequest : VirtualChannelMessageBase
    {
        public ChangePinRequest()
            : base(Enum.MessageType.ChangePinRequest)
        {
        }

        public ulong deviceAddress { get; set; }


    }
}
