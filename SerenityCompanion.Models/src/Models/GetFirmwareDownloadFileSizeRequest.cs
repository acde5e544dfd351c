#region

using DorlaDex.Common.TransferService.Core.Models;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for GetFirmwareDownloadFileSizeRequest
/// </summary>
public class GetFirmwareDownloadFileSizeRequest : BaseRequest
{
    #region Class Variables

    /// <summary>The ulong</summary>
    public ulong deviceAddress { get; set; }

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a GetFirmwareDownloadFileSizeRequest object.
    /// </summary>
    public GetFirmwareDownloadFileSizeRequest()
        : base()
    {
    }

    #endregion
}
