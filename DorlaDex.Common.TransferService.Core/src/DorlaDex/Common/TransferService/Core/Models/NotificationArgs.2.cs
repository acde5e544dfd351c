/*
 * Payload for a device notification: its type, the device address, optional data and text, and an
 * exception. DeviceBase fills the type, address and text when a status send fails offline.
 */
using System;
using DorlaDex.Common.TransferService.Core.Enum;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class NotificationArgs

    {
        public Exception Exception { get; set; }
        public NotificationType NotificationType { get; set; }
        public UInt64 DeviceAddress { get; set; }
        public byte[] Data { get; set; }
        public string Text { get; set; }
    }
}
