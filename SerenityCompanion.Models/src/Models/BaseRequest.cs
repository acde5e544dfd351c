#region

using System.Text.Json;
using TransferService.Core;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Base of every companion request model
/// </summary>
public class BaseRequest
{
    #region Class Constructors

    /// <summary>
    /// Instantiates a BaseRequest object.
    /// </summary>
    public BaseRequest()
    {
    }

    #endregion
}
