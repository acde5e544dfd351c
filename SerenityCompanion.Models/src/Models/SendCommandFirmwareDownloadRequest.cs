#region

using DorlaDex.Common.TransferService.Core.Models;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for SendCommandFirmwareDownloadRequest
/// </summary>
public class SendCommandFirmwareDownloadRequest : BaseRequest
{
    #region Class Variables

    /// <summary>The ulong</summary>
    public ulong deviceAddress { get; set; }

    /// <summary>The byte[]</summary>
    public byte[] fileBuffer { get; set; }

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a SendCommandFirmwareDownloadRequest object.
    /// </summary>
    public SendCommandFirmwareDownloadRequest()
        : base()
    {
    }

    #endregion
}
