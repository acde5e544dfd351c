using TransferService.VirtualChannel.Models.Models;

namespace DorlaDex.Common.TransferService.VirtualChannel
{
    /// <summary>
    /// Raised for the packets the remote end pushes on its own (context id -1).
    /// </summary>
    public delegate void CheckPacketsNotificationHandler(CheckPacketsReply e);
}
