#region

using System.Text.Json;
using TransferService.Core;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for ResumeConnectionReply
/// </summary>
public class ResumeConnectionReply : BaseResponse
{
    #region Class Variables

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a ResumeConnectionReply object.
    /// </summary>
    public ResumeConnectionReply()
        : base()
    {
    }

    #endregion

    #region Class Functions

    #endregion

}
