/*
 * Carries a payload received from a device address, with an endpoint type that may be null.
 */
namespace DorlaDex.Common.TransferService.Core.Models;
using DorlaDex.Common.TransferService.Core.Enum;

public partial class PacketReceivedArgs
{
    public ulong DeviceAddress { get; set; }
    public DeviceEndpointType? DeviceEndpointType { get; set; }
    public byte[] Payload { get; set; }
}
