/*
 * Describes a per-service sender that reports a running command, matches a service UUID, and sends
 * data or status bytes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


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
