using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// LoggingData TYPE = 36
    /// </summary>
    public class LoggingData : MessageBase
    {
        /// <summary>
        /// The 'LogData' property.
        /// </summary>
        [MessagePackMember(2)]
        public string LogData { get; set; }
    }
}
