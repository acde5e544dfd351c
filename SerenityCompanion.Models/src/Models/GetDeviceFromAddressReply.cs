#region

using DorlaDex.Common.TransferService.Core.Models;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for GetDeviceFromAddressReply
/// </summary>
public class GetDeviceFromAddressReply : BaseResponse
{
    #region Class Variables

    /// <summary>The device</summary>
    public DeviceBase device { get; set; }

    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a GetDeviceFromAddressReply object.
    /// </summary>
    public GetDeviceFromAddressReply()
        : base()
    {
    }

    #endregion
}
