/*
 * Defines the reply that lists connected devices as ConnectedDevice entries on top of
 * BaseResponse; the constructor does not set the list, so it stays null until assigned.
 */
#region

using System.Text.Json;
using TransferService.Core;

#endregion

namespace SerenityCompanion.Models.Models;

/// <summary>
/// Model for GetConnectedDevicesResponse
/// </summary>
public class GetConnectedDevicesReply : BaseResponse
{
    #region Class Variables

    /// <summary>The list of type SerenityCompanion.Models.Models.ConnectedDevice</summary>
    public List<ConnectedDevice> devices { get; set; }

    #endregion




    #region Class Constructors

    /// <summary>
    /// Instantiates a GetConnectedDevicesResponse object.
    /// </summary>
    public GetConnectedDevicesReply()
        : base()
    {
    }

    #endregion

    #region Class Functions

    #endregion

}

/// <summary>
/// One device entry with a 64-bit unsigned address; its two int acknowledgement fields have no
/// range checks here.
/// </summary>
public class ConnectedDevice
{
    /// <summary>The ulong</summary>
    public ulong Address { get; set; }
    /// <summary>The string</summary>
    public string Name { get; set; }
    /// <summary>The bool</summary>
    public bool Connected { get; set; }


    /// <summary>The int</summary>
    public int TransactionAckStatus { get; set; }

    /// <summary>The int</summary>
    public int TransactionAckProgress { get; set; }
}
