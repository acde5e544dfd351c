using DorlaDex.Common.TransferService.Core.Models;
using TransferService.Core.Interfaces;

namespace TransferService.Core.Extensions
{
    /// <summary>
    /// The call shapes the service uses, each passed on to the ITransferService member that does
    /// the work.
    /// </summary>
    public static class TransferServiceExtensions
    {
        public static Task<bool> ConnectToDevice(this ITransferService transferService, ulong deviceAddress, int maxWaitTimeSeconds, bool reconnect, CancellationToken cancellationToken = default, bool failOnSkipScan = false)
        {
            return transferService.ConnectToDevice(new ConnectionSettings
            {
                deviceAddress = deviceAddress,
                maxWaitTimeSeconds = maxWaitTimeSeconds,
                reconnect = reconnect,
                cancellationToken = cancellationToken,
                failOnSkipScan = failOnSkipScan
            });
        }

        /// <summary>
        /// Sends the given frames of the packet.
        /// </summary>
        public static Task SendCommand(this ITransferService transferService, ulong deviceAddress, Packet packet, List<Frame> frames)
        {
            return transferService.SendCommand(deviceAddress, new Packet { PacketId = packet.PacketId, ControlFrameHeader = packet.ControlFrameHeader, ListFrames = frames });
        }

        /// <summary>
        /// The devices found by scanning, paired devices left out; blocks until the list is ready.
        /// </summary>
        public static List<DeviceInfo> GetAvailableDevices(this ITransferService transferService)
        {
            return transferService.GetAvailableDevices(false).GetAwaiter().GetResult();
        }
    }
}
