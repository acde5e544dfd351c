#region

using DorlaDex.Common.TransferService.Core.Models;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for ReportUserActivityReply
/// </summary>
public class ReportUserActivityReply : BaseResponse
{
    #region Class Variables

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a ReportUserActivityReply object.
    /// </summary>
    public ReportUserActivityReply()
        : base()
    {
    }

    #endregion
}
