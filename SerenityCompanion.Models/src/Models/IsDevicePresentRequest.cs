#region

using System.Text.Json;
using TransferService.Core;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for IsDevicePresentRequest
/// </summary>
public class IsDevicePresentRequest : BaseRequest
{
    #region Class Variables

    /// <summary>The ulong</summary>
    public ulong deviceAddress { get; set; }

    /// <summary>The string</summary>
    public string readerName { get; set; }



    #endregion

    #region Class Constructors

    /// <summary>
    /// Instantiates a IsDevicePresentRequest object.
    /// </summary>
    public IsDevicePresentRequest()
        : base()
    {
    }

    #endregion

    #region Class Functions

    #endregion

}
