/*
 * Logging-off command built on MessageBase rather than TransactionMessageBase, with no fields of
 * its own.
 */
namespace TransferService.Core.Models
{
    /// <summary>
    /// DisableLogging TYPE = 38
    /// </summary>
    public class DisableLogging : MessageBase
    {
        public DisableLogging()
        {
        }

        public DisableLogging(MessageBase messageBase) : base(messageBase)
        {

        }
    }
}
