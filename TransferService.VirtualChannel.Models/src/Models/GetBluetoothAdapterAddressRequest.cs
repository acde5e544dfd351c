/*
 * Field-less request tagged GetBluetoothAdapterAddressRequest; it names no device or address of
 * its own.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetBluetoothAdapterAddressRequest : VirtualChannelMessageBase
    {
        public GetBluetoothAdapterAddressRequest()
            : base(Enum.MessageType.GetBluetoothAdapterAddressRequest)
        {
        }

    }
}
