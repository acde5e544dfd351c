/*
 * Reply tagged GetBluetoothAdapterAddressReply returning the adapter address as a string, unlike
 * the ulong deviceAddress fields used elsewhere.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetBluetoothAdapterAddressReply : VirtualChannelMessageBase
    {
        public GetBluetoothAdapterAddressReply()
            : base(Enum.MessageType.GetBluetoothAdapterAddressReply)
        {
        }

        public string AdapterAddress { get; set; }

    }
}
