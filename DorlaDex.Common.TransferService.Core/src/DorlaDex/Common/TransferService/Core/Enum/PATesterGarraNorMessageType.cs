/*
 * Numeric codes for factory test messages sent to a card, stored as uint; each request value n is
 * answered by an Ack value of n + 100.
 */
using System;

namespace DorlaDex.Common.TransferService.Core.Enum
{
    public enum PATesterGarraNorMessageType : uint
    {
        GetDeviceDetails = 1,
        GetDeviceDetailsAck = 101,
        GetPowerDetails = 2,
        GetPowerDetailsAck = 102,
        PerformBeepTest = 3,
        PerformBeepTestAck = 103,
        PerformDisplayTest = 4,
        PerformDisplayTestAck = 104,
        GetKeypadStatus = 5,
        GetKeypadStatusAck = 105,
        GetTamperStatus = 6,
        GetTamperStatusAck = 106,
        PerformBLETest = 7,
        PerformBLETestAck = 107,
        PerformSRAMTest = 8,
        PerformSRAMTestAck = 108,
        PerformQSPITest = 9,
        PerformQSPITestAck = 109,
        PerformNFCTest = 10,
        PerformNFCTestAck = 110,
        GetRTCDetails = 11,
        GetRTCDetailsAck = 111,
        PerformFactoryReset = 12,
        PerformFactoryResetAck = 112,
        /// <summary>
        /// For example, Ping is 13 and PingAck is 113; keep the same +100 offset when adding a new
        /// request and Ack pair.
        /// </summary>
        Ping = 13,
        PingAck = 113,
        Sleep = 14,
        SleepAck = 114
    }
}
