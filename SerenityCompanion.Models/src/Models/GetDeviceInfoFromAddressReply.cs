#region

using DorlaDex.Common.TransferService.Core.Models;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for GetDeviceInfoFromAddressReply
/// </summary>
public class GetDeviceInfoFromAddressReply : BaseResponse
{
    #region Class Variables

    /// <summary>The DorlaDex.Common.TransferService.Core.Models.DeviceInfo</summary>
    public DorlaDex.Common.TransferService.Core.Models.DeviceInfo device { get; set; }

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a GetDeviceInfoFromAddressReply object.
    /// </summary>
    public GetDeviceInfoFromAddressReply()
        : base()
    {
    }

    #endregion
}
