/*
 * Reply tagged DeviceInfoReply giving a device's 64-bit Address, its Name and Connected state,
 * plus an int TransactionAckStatus code.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class DeviceInfoReply : VirtualChannelMessageBase
    {
        public DeviceInfoReply()
            : base(Enum.MessageType.DeviceInfoReply)
        {
        }

        public ulong Address { get; set; }
        public string Name { get; set; }
        public bool Connected { get; set; }
        public int TransactionAckStatus { get; set; }
    }
}
