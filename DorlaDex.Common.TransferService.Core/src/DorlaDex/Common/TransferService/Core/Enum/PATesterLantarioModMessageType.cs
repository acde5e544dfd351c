/*
 * Factory test codes for modules, kept in the 2000 range so they do not overlap the card codes;
 * each Ack is its request plus 100, e.g. ResetTamper 2003 and ResetTamperAck 2103.
 */
using System;

namespace DorlaDex.Common.TransferService.Core.Enum
{
    public enum PATesterLantarioModMessageType : uint
    {
        GetDeviceDetails = 2000,
        GetDeviceDetailsAck = 2100,
        GetPowerDetails = 2001,
        GetPowerDetailsAck = 2101,
        GetTamperStatus = 2002,
        GetTamperStatusAck = 2102,
        ResetTamper = 2003,
        ResetTamperAck = 2103,
        GetUSBATestDetails = 2005,
        GetUSBATestDetailsAck = 2105,
        ConfigureWifi = 2006,
        ConfigureWifiAck = 2106,
        FactoryReset = 2010,
        FactoryResetAck = 2110
    }
}
