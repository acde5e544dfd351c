#region

using DorlaDex.Common.TransferService.Core.Models;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for ScanRequest
/// </summary>
public class ScanRequest : BaseRequest
{
    #region Class Variables

    /// <summary>The bool</summary>
    public bool ShowPairedDevices { get; set; }

    /// <summary>The bool</summary>
    public bool Clear { get; set; }

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a ScanRequest object.
    /// </summary>
    public ScanRequest()
        : base()
    {
    }

    #endregion
}
