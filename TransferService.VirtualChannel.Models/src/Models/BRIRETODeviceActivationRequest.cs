/*
 * Request tagged BRIRETODeviceActivationRequest that names its target by a 64-bit deviceAddress;
 * the base constructor also gives it a new context id.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class BRIRETODeviceActivationRequest : VirtualChannelMessageBase
    {
        public BRIRETODeviceActivationRequest()
            : base(Enum.MessageType.BRIRETODeviceActivationRequest)
        {
        }

        public ulong deviceAddress { get; set; }

    }
}
