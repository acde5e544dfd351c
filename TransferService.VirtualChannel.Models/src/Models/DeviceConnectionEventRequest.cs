/*
 * Field-less request tagged DeviceConnectionEventRequest; only the inherited type, context id and
 * Success values travel with it.
 */
using System;
namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class DeviceConnectionEventRequest : VirtualChannelMessageBase
    {
        public DeviceConnectionEventRequest()
            : base(Enum.MessageType.DeviceConnectionEventRequest)
        {
        }
    }
}
