/*
 * Field-less request tagged GetDevicesForServiceUUIDRequest; it sends no UUID or other value of
 * its own.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetDevicesForServiceUUIDRequest : VirtualChannelMessageBase
    {
        public GetDevicesForServiceUUIDRequest()
            : base(Enum.MessageType.GetDevicesForServiceUUIDRequest)
        {
        }

    }
}
