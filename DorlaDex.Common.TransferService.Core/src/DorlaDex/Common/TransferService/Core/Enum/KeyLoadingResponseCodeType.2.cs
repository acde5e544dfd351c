/*
 * Wraps the KeyLoadingAckType enum, whose values 0 to 6 name key-loading reply codes, with 0
 * meaning acknowledge.
 */
namespace DorlaDex.Common.TransferService.Core.Enum
{
    public class KeyLoadingResponseCodeType
    {
        public KeyLoadingResponseCodeType()
        {
        }

        public enum KeyLoadingAckType
        {
            Acknowledge = 0,
            BadFieldCount = 1,
            BadFieldSize = 2,
            BadFieldValue = 3,
            Tamper = 4,
            MissingKeys = 5,
            Locked = 6
        }
    }
}
