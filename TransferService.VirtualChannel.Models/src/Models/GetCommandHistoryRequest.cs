/*
 * Request tagged GetCommandHistoryRequest naming, by deviceAddress, the one device whose command
 * history is wanted.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetCommandHistoryRequest : VirtualChannelMessageBase
    {
        public GetCommandHistoryRequest()
            : base(Enum.MessageType.GetCommandHistoryRequest)
        {
        }

        public ulong deviceAddress { get; set; }

    }
}
