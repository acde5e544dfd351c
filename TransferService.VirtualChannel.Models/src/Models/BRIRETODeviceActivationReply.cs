/*
 * Field-less reply tagged BRIRETODeviceActivationReply; it carries only the base type, context id
 * and Success values.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class BRIRETODeviceActivationReply : VirtualChannelMessageBase
    {
        public BRIRETODeviceActivationReply()
            : base(Enum.MessageType.BRIRETODeviceActivationReply)
        {
        }

    }
}
