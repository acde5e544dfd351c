#region

using System.Text.Json;
using TransferService.Core;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for GetConnectedDevicesRequest
/// </summary>
public class GetConnectedDevicesRequest : BaseRequest
{
    #region Class Variables

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a GetConnectedDevicesRequest object.
    /// </summary>
    public GetConnectedDevicesRequest()
        : base()
    {
    }

    #endregion

    #region Class Functions

    #endregion

}
