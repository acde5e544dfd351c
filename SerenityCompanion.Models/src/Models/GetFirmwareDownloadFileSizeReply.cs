#region

using DorlaDex.Common.TransferService.Core.Models;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for GetFirmwareDownloadFileSizeReply
/// </summary>
public class GetFirmwareDownloadFileSizeReply : BaseResponse
{
    #region Class Variables

    /// <summary>The double</summary>
    public double fileSize { get; set; }

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a GetFirmwareDownloadFileSizeReply object.
    /// </summary>
    public GetFirmwareDownloadFileSizeReply()
        : base()
    {
    }

    #endregion
}
