#region

using System.Text.Json;
using TransferService.Core;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for PauseConnectionReply
/// </summary>
public class PauseConnectionReply : BaseResponse
{
    #region Class Variables

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a PauseConnectionReply object.
    /// </summary>
    public PauseConnectionReply()
        : base()
    {
    }

    #endregion

    #region Class Functions
    #endregion

}
