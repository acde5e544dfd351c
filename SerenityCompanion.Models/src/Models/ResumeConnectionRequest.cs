#region

using System.Text.Json;
using TransferService.Core;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for ResumeRequest
/// </summary>
public class ResumeConnectionRequest : BaseRequest
{
    #region Class Variables

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a ResumeRequest object.
    /// </summary>
    public ResumeConnectionRequest()
        : base()
    {
    }

    #endregion

    #region Class Functions

    #endregion

}
