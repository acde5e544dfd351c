/*
 * Device service contract: busy check, service UUID match, and async sending of data or status
 * bytes.
 */
namespace DorlaDex.Common.TransferService.Core.Interfaces
{
    public interface IDeviceService
    {
        bool CommandInProgress();

        bool ServiceUuidMatch(Guid serviceUuid);

        Task SendData(IReadOnlyCollection<byte> readOnlyBuffer);

        Task SendStatus(IReadOnlyCollection<byte> readOnlyBuffer);
    }
}
