#region

using DorlaDex.Common.TransferService.Core.Models;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for ReleaseReply
/// </summary>
public class ReleaseReply : BaseResponse
{
    #region Class Variables

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a ReleaseReply object.
    /// </summary>
    public ReleaseReply()
        : base()
    {
    }

    #endregion
}
