/*
 * Field-less request tagged ResetAdapterStatusRequest; it names no device and carries only base
 * values.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class ResetAdapterStatusRequest: VirtualChannelMessageBase
    {
        public ResetAdapterStatusRequest()
            : base(Enum.MessageType.ResetAdapterStatusRequest)
        {
        }

    }
}
