/*
 * Logging-on command on MessageBase; it declares only constructors, so all content comes from the
 * base.
 */
namespace TransferService.Core.Models
{
    /// <summary>
    /// EnableLogging TYPE = 37
    /// </summary>
    public class EnableLogging : MessageBase
    {
        public EnableLogging()
        {
        }

        public EnableLogging(MessageBase messageBase) : base(messageBase)
        {

        }
    }
}
