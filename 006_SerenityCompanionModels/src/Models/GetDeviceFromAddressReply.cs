#region

using DorlaDex.Common.TransferService.Core.Interfaces;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for GetDeviceFromAddressReply
/// </summary>
public class GetDeviceFromAddressReply : BaseResponse
{
    #region Class Variables

    /// <summary>The IDevice</summary>
    public IDevice device { get; set; }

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
