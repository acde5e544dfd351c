/*
 * Names Windows device-property keys as strings, so discovery code can request these properties
 * and then read each value back by the same key.
 */
namespace DorlaDex.Common.TransferService.BluetoothLE.Consts;

public static class DeviceInformationProperties
{
    /// <summary>
    /// These are mutable static fields rather than constants, so any code can reassign a key for
    /// the whole process.
    /// </summary>
    public static string ProtocolId = "System.Devices.Aep.ProtocolId";
    public static string ContainerId = "System.Devices.ContainerId";
    public static string FriendlyName = "System.Devices.FriendlyName";
    public static string DeviceAddress = "System.Devices.Aep.DeviceAddress";
    public static string SignalStrength = "System.Devices.Aep.SignalStrength";
    public static string IsConnected = "System.Devices.Aep.IsConnected";
    public static string IsConnectable = "System.Devices.Aep.Bluetooth.Le.IsConnectable";
    public static string Connected = "System.Devices.Connected";
    public static string IsPaired = "System.Devices.Aep.IsPaired";
    public static string Paired = "System.Devices.Paired";
    public static string CanPair = "System.Devices.Aep.CanPair";
    public static string LastSeenTime = "System.Devices.Aep.Bluetooth.LastSeenTime";
}
