/*
 * Holds Windows device property key names as string fields, for looking up device properties such
 * as address, signal strength and pairing state by name.
 */
namespace DorlaDex.Common.TransferService.BluetoothLE.Consts
{
    public static class DeviceInformationProperties
    {	
        /// <summary>
        /// The fields are static but neither const nor readonly, so any code can reassign a key at
        /// run time.
        /// </summary>
        public static string ProtocolId = "System.Devices.Aep.ProtocolId";
        public static string ContainerId = "System.Devices.ContainerId";
        public static string FriendlyName = $"System.Devices.FriendlyName";
        public static string DeviceAddress = "System.Devices.Aep.DeviceAddress";
        public static string SignalStrength = "System.Devices.Aep.SignalStrength";
        public static string IsConnected = "System.Devices.Aep.IsConnected";
        public static string IsConnectable = "System.Devices.Aep.Bluetooth.Le.IsConnectable";
        /// <summary>
        /// Pairs with IsConnected, as Paired below pairs with IsPaired; each pair holds the Aep key
        /// and the device-level key.
        /// </summary>
        public static string Connected = "System.Devices.Connected";
        public static string IsPaired = "System.Devices.Aep.IsPaired";
        public static string Paired = "System.Devices.Paired";
        public static string CanPair = "System.Devices.Aep.CanPair";
        public static string LastSeenTime = "System.Devices.Aep.Bluetooth.LastSeenTime";
    }
}
