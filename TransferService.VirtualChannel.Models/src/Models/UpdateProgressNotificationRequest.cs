/*
 * Field-less request tagged UpdateProgressNotificationRequest; its reply carries the Progress and
 * Total values.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class UpdateProgressNotificationRequest: VirtualChannelMessageBase
    {
        public UpdateProgressNotificationRequest()
            : base(Enum.MessageType.UpdateProgressNotificationRequest)
        {
        }

    }
}
