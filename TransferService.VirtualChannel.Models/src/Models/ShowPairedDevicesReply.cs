/*
 * Field-less reply tagged ShowPairedDevicesReply; it carries only the base type, context id and
 * Success.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class ShowPairedDevicesReply : VirtualChannelMessageBase
    {
        public ShowPairedDevicesReply()
            : base(Enum.MessageType.ShowPairedDevicesReply)
        {
        }

    }
}
