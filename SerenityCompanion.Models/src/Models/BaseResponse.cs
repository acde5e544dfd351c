#region

using System.Text.Json;
using TransferService.Core;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Base of every companion reply model
/// </summary>
public class BaseResponse
{
    #region Class Variables

    /// <summary>Whether the companion carried out the request</summary>
    public bool Success { get; set; }

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a BaseResponse object.
    /// </summary>
    public BaseResponse()
    {
    }

    #endregion
}
