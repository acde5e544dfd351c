#region

using DorlaDex.Common.TransferService.Core.Models;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for RequestMissingFrameTestRequest
/// </summary>
public class RequestMissingFrameTestRequest : BaseRequest
{
    #region Class Variables

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a RequestMissingFrameTestRequest object.
    /// </summary>
    public RequestMissingFrameTestRequest()
        : base()
    {
    }

    #endregion
}
