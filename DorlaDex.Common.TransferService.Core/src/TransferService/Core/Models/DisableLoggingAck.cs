namespace TransferService.Core.Models
{
    /// <summary>
    /// DisableLoggingAck TYPE = 15398
    /// </summary>
    public class DisableLoggingAck : MessageBase
    {

    }
}
