/*
 * Signature of ITransferService.DeviceNotification handlers; each call receives one
 * NotificationArgs.
 */
using DorlaDex.Common.TransferService.Core.Models;

namespace TransferService.Core.Interfaces
{
    public delegate void DeviceNotificationHandler(NotificationArgs e);
}
