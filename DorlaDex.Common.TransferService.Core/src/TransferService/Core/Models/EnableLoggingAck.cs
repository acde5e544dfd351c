namespace TransferService.Core.Models
{
    /// <summary>
    /// EnableLoggingAck TYPE = 15397
    /// </summary>
    public class EnableLoggingAck : MessageBase
    {
    }
}
