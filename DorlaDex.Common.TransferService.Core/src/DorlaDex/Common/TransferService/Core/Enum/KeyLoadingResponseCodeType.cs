/*
 * Key loading acknowledgement codes, nested in a class, so callers write
 * KeyLoadingResponseCodeType.KeyLoadingAckType; zero means acknowledged.
 */
namespace DorlaDex.Common.TransferService.Core.Enum
{
    public class KeyLoadingResponseCodeType
    {
        public enum KeyLoadingAckType : int
        {
            Acknowledge = 0,
            BadFieldCount = 1,
            BadFieldSize = 2,
            BadFieldValue = 3,
            Tamper = 4,
            MissingKeys = 5,
            Locked = 6
        };
    }
}
