/*
 * Numeric log-service request and acknowledgement codes, stored as unsigned 16-bit values.
 */
using System;

namespace TransferService.Core.Enum
{
    public enum LogServiceMessageType : ushort
    {
        Rewind = 8000,
        /// <summary>
        /// Each acknowledgement code is its request code plus 100.
        /// </summary>
        RewindAck = 8100,
        Stop = 8001,
        StopAck = 8101,
        Start = 8002,
        StartAck = 8102,
        Forward = 8003,
        ForwardAck = 8103,
        Get = 8004,
        GetAck = 8104
    }
}
