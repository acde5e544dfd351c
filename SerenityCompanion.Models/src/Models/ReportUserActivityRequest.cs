#region

using DorlaDex.Common.TransferService.Core.Models;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for ReportUserActivityRequest
/// </summary>
public class ReportUserActivityRequest : BaseRequest
{
    #region Class Variables

    /// <summary>The double</summary>
    public double idleSeconds { get; set; }

    /// <summary>The bool</summary>
    public bool sessionLocked { get; set; }

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a ReportUserActivityRequest object.
    /// </summary>
    public ReportUserActivityRequest()
        : base()
    {
    }

    #endregion
}
