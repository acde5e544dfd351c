#region

using System.Text.Json;
using TransferService.Core;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for PauseConnectionRequest
/// </summary>
public class PauseConnectionRequest : BaseRequest
{
    #region Class Variables

    /// <summary>The ulong to auto resume after seconds</summary>
    public ulong autoResumeAfterSeconds { get; set; }

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a PauseConnectionRequest object.
    /// </summary>
    public PauseConnectionRequest()
        : base()
    {
    }

    #endregion

    #region Class Functions

    #endregion

}
