/*
 * Reply tagged UpdateProgressNotificationReply carrying Progress and Total as unsigned ints, so
 * neither can be negative; both read 0 unless set.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class UpdateProgressNotificationReply: VirtualChannelMessageBase
    {
        public UpdateProgressNotificationReply()
            : base(Enum.MessageType.UpdateProgressNotificationReply)
        {
        }

        public uint Progress { get; set; }
        public uint Total { get; set; }

    }
}
