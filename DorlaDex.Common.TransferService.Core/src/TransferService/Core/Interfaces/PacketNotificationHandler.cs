/*
 * Signature of ITransferService.PacketNotification handlers, called with one PacketReceivedArgs
 * each.
 */
using DorlaDex.Common.TransferService.Core.Models;

namespace TransferService.Core.Interfaces
{
    public delegate void PacketNotificationHandler(PacketReceivedArgs e);
}
