namespace TransferService.Core.Models
{
    /// <summary>
    /// DisableLogging TYPE = 38
    /// </summary>
    public class DisableLogging : MessageBase
    {
        /// <summary>
        /// Carries only the header; there is no payload.
        /// </summary>
        public DisableLogging(MessageBase messageBase) : base(messageBase)
        {

        }
    }
}
