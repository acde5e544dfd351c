#region

using DorlaDex.Common.TransferService.Core.Models;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for RequestMissingFrameTestReply
/// </summary>
public class RequestMissingFrameTestReply : BaseResponse
{
    #region Class Variables

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a RequestMissingFrameTestReply object.
    /// </summary>
    public RequestMissingFrameTestReply()
        : base()
    {
    }

    #endregion
}
