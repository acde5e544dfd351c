/*
 * Signature of ITransferService.StatusNotification handlers, taking StatusReceivedArgs rather than
 * packet args.
 */
using DorlaDex.Common.TransferService.Core.Models;

namespace TransferService.Core.Interfaces
{
    public delegate void StatusNotificationHandler(StatusReceivedArgs e);
}
