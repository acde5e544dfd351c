/*
 * Tags an APDU by protocol, stored as short, with None at zero for untagged.
 */
using System;

namespace DorlaDex.Common.TransferService.Core.Enum
{
    public enum APDUMessageType : short
    {
        None = 0,
        Lantario = 1,
        FIDO2 = 2,
        PIV = 3
    }
}
