/*
 * Request tagged GetDeviceFromAddressRequest holding the 64-bit deviceAddress to look up, built
 * with the next shared context id from the base.
 */
using System;
using DorlaDex.Common.TransferService.Core.Models;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetDeviceFromAddressRequest : VirtualChannelMessageBase
    {
        public GetDeviceFromAddressRequest()
            : base(Enum.MessageType.GetDeviceFromAddressRequest)
        {
        }

        public ulong deviceAddress { get; set; }


    }
}
