#region

using System.Text.Json;
using TransferService.Core;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for IsDevicePresentResponse
/// </summary>
public class IsDevicePresentReply : BaseResponse
{
    #region Class Variables

    /// <summary>The bool</summary>
    public bool isDevicePresent { get; set; }


    #endregion




    #region Class Constructors

    /// <summary>
    /// Instantiates a IsDevicePresentResponse object.
    /// </summary>
    public IsDevicePresentReply()
        : base()
    {
    }

    #endregion

    #region Class Functions

    #endregion

}
