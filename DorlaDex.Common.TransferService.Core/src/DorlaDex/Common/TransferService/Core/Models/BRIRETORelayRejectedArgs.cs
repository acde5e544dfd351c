/*
 * Event data giving the device address and the status code of a rejected BRIRETO relay.
 */
namespace DorlaDex.Common.TransferService.Core.Models
{
    public class BRIRETORelayRejectedArgs
    {
        public ulong DeviceAddress { get; set; }
        public int StatusCode { get; set; }
    }
}
