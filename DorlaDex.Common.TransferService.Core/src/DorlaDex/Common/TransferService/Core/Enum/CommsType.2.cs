/*
 * Names the transport a device link uses, with Unknown as value 0.
 */
using DorlaDex.Common.TransferService.Core.Enum;

namespace DorlaDex.Common.TransferService.Core.Enum
{
    public enum CommsType
    {
        Unknown,
        BLE,
        UDP,
        SER,
        REST,
        VC
    }
}
