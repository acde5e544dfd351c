/*
 * Request tagged ConnectRequest carrying a deviceAddress, readerName and ipAddress, a
 * maxWaitTimeSeconds limit and three bool options: reconnect, failOnSkipScan and
 * sendDiscoveryMessage.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class ConnectRequest : VirtualChannelMessageBase
    {
        public ConnectRequest()
            : base(Enum.MessageType.ConnectRequest)
        {
        }

        public ulong deviceAddress { get; set; }
        public string readerName { get; set; }
        public string ipAddress { get; set; }
        public int maxWaitTimeSeconds { get; set; }
        public bool reconnect { get; set; }
        public bool failOnSkipScan { get; set; }
        public bool sendDiscoveryMessage { get; set; }
    }
}
