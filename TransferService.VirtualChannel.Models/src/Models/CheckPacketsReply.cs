using System;
using System.Collections.Generic;

namespace TransferService.VirtualChannel.Models.Models
{
    /// <summary>
    /// Carries the link state together with the packets gathered for the device.
    /// </summary>
    [Serializable]
    public class CheckPacketsReply : VirtualChannelMessageBase
    {
        public CheckPacketsReply()
            :base(Enum.MessageType.CheckPacketsReply)
        {
        }
        public bool connected { get; set; }
        /// <summary>
        /// Null until the sender fills it in; an empty list means nothing new.
        /// </summary>
        public List<DevicePacket> packets { get; set; }
        public bool NFCPresent { get; set; }
        public bool NFCPolling { get; set; }
        public int NFCReaderStateType { get; set; }
        /// <summary>
        /// Counters that only grow: each rise reports one more failed send, relay rejection or
        /// unresponsive card since the companion started.
        /// </summary>
        public long SendFailedSeq { get; set; }
        public long BRIRETORelayRejectedSeq { get; set; }
        public int BRIRETORelayRejectedStatusCode { get; set; }
        public long CardUnresponsiveSeq { get; set; }
    }
}
