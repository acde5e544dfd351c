/*
 * Reply built on MessageBase that declares only constructors, adding nothing to the packed
 * content.
 */
namespace TransferService.Core.Models
{
    /// <summary>
    /// LoggingDataResponse TYPE = 104
    /// </summary>
    public class LoggingDataResponse : MessageBase
    {

        public LoggingDataResponse()
        {
        }

        public LoggingDataResponse(MessageBase messageBase) : base(messageBase)
        {

        }
    }
}
