/*
 * Chooses the GATT service to send to: Lantario is 0 and Fido is 1.
 */
namespace DorlaDex.Common.TransferService.Core.Enum
{
    using System;

    public enum GattServiceEndpointType : int
    {
        Lantario = 0,
        Fido = 1,
        LANTARIO_SERVICE = Lantario,
    }
}
