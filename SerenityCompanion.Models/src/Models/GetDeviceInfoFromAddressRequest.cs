#region

using DorlaDex.Common.TransferService.Core.Models;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for GetDeviceInfoFromAddressRequest
/// </summary>
public class GetDeviceInfoFromAddressRequest : BaseRequest
{
    #region Class Variables

    /// <summary>The ulong</summary>
    public ulong deviceAddress { get; set; }

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a GetDeviceInfoFromAddressRequest object.
    /// </summary>
    public GetDeviceInfoFromAddressRequest()
        : base()
    {
    }

    #endregion
}
