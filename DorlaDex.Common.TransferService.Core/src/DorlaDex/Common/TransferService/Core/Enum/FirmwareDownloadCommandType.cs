/*
 * Firmware download command codes, stored as ushort. Acknowledge and RequestChunk sit at 1100 and
 * 1101, and SendChunk at 1001.
 */
namespace DorlaDex.Common.TransferService.Core.Enum
{
    using System;

    public enum FirmwareDownloadCommandType : ushort
    {
        InitDownload = 1000,
        Acknowledge = 1100,
        RequestChunk = 1101,
        SendChunk = 1001,
        GetVersion = 1002,
        GetVersionAck = 1012
    }
}
