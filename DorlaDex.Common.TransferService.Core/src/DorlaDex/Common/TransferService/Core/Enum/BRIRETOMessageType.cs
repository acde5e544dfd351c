/*
 * Message codes in the 7000 range; both requests share the single Response code 7100.
 */
using System;

namespace DorlaDex.Common.TransferService.Core.Enum
{
    public enum BRIRETOMessageType : ushort
    {
        Activation = 7000,
        Transaction = 7001,
        Response = 7100
    }
}
