/*
 * Kinds of device operation; Connect is 0, so it is the default value.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

  /// <summary>
  /// Represents the type of operation that a device can perform.
  /// </summary>
  public enum DeviceOperationKind
  {
    Connect,

    Disconnect
  }
