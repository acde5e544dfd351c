/*
 * Message codes for the demo endpoint, stored as ushort. An acknowledgement is its request plus
 * 10, a response is the request plus 100, and the response's acknowledgement adds 10 again: GetPin
 * 3001, GetPinAck 3011, GetPinResponse 3101, GetPinResponseAck 3111.
 */
using System;

namespace TransferService.Core.Enum
{
    public enum DemoMessageType : ushort
    {
        // For GetTransactionState - 30xx
        GetTransactionState = 3000,
        GetTransactionStateAck = 3010,

        // For GetPin       - 30x1
        GetPin = 3001,
        GetPinAck = 3011,

        GetPinResponse = 3101,
        GetPinResponseAck = 3111,

        // For TapAndPin    - 30x2
        TapAndPin = 3002,
        TapAndPinAck = 3012,


        TapAndPinResponse = 3102,
        TapAndPinResponseAck = 3112,

        CancelTransaction = 3900,
        CancelTransactionAck = 3910,
    }
}
