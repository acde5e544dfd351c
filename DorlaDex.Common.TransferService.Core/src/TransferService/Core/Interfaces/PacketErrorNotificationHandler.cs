/*
 * Signature of ITransferService.PacketErrorNotification handlers; it takes PacketReceivedArgs, as
 * PacketNotificationHandler does.
 */
using DorlaDex.Common.TransferService.Core.Models;

namespace TransferService.Core.Interfaces
{
    public delegate void PacketErrorNotificationHandler(PacketReceivedArgs e);
}
