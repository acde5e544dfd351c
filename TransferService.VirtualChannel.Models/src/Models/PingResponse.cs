/*
 * Response tagged PingResponse, the only counterpart here not named Reply, carrying version and
 * name strings and a CommsType value.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class PingResponse : VirtualChannelMessageBase
    {

        public PingResponse()
            : base(Enum.MessageType.PingResponse)
        {
        }
        public string version { get; set; }
        public string name { get; set; }
        public DorlaDex.Common.TransferService.Core.Enum.CommsType commsType { get; set; }
    }
}
