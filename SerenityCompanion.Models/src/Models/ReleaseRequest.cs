#region

using DorlaDex.Common.TransferService.Core.Models;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for ReleaseRequest
/// </summary>
public class ReleaseRequest : BaseRequest
{
    #region Class Variables

    /// <summary>The ulong</summary>
    public ulong deviceAddress { get; set; }

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a ReleaseRequest object.
    /// </summary>
    public ReleaseRequest()
        : base()
    {
    }

    #endregion
}
