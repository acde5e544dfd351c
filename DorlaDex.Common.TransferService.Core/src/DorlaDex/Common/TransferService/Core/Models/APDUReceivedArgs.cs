/*
 * Carries an APDU reply and its protocol tag from one device address.
 */
using DorlaDex.Common.TransferService.Core.Enum;

namespace DorlaDex.Common.TransferService.Core.Models;
public class APDUReceivedArgs
{
    public ulong DeviceAddress { get; set; }

    public APDUMessageType APDUMessageType { get; set; }

    public byte[] Data { get; set; }
}
