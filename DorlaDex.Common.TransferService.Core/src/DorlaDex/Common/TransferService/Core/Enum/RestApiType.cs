/*
 * Request kinds as ushort codes starting at 1, so zero names none of them.
 */
using System;

namespace DorlaDex.Common.TransferService.Core.Enum
{
    public enum RestApiType : ushort 
    {
        GET = 1,
        PUT = 2,
        DELETE = 3,
    }
}
