#region

using DorlaDex.Common.TransferService.Core.Models;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for SendCommandFirmwareDownloadReply
/// </summary>
public class SendCommandFirmwareDownloadReply : BaseResponse
{
    #region Class Variables

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a SendCommandFirmwareDownloadReply object.
    /// </summary>
    public SendCommandFirmwareDownloadReply()
        : base()
    {
    }

    #endregion
}
