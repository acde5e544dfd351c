/*
 * Adapts the shared transfer-service base to Bluetooth Low Energy by forwarding nearly every
 * operation to one BluetoothLEImpl instance created in the constructor. Device notifications from
 * that instance are routed to the base class handler, so connection events flow upward without
 * this class handling them. Setting IsActive is the switch that initialises or clears the
 * Bluetooth stack behind every other call. The service configuration supplies the transmit delay,
 * the MTU override and the FIDO connect flag, each read at the moment of the call that uses it, so
 * a changed config affects the next send or connect.
 */
using DorlaDex.Common.TransferService.BluetoothLE.Consts;
using DorlaDex.Common.TransferService.Core;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Interfaces;
using DorlaDex.Common.TransferService.Core.Models;
using DorlaDex.Common.Utilities;
using TransferService.Core.Interfaces;

namespace DorlaDex.Common.TransferService.BluetoothLE
{
    public class TransferServiceImpl : TransferServiceBase
    {
        /// <summary>
        /// The one backend that every override delegates to; it is assigned once in the constructor
        /// and never replaced.
        /// </summary>
        private BluetoothLEImpl? bluetoothLE;
        private bool isActive;

        public override bool IsActive
        {
            get
            {
                return isActive;
            }
            // The flag is written only after InitBluetooth or ClearBluetooth returns, so if either
            // throws, IsActive keeps its old value. Setting the same value twice calls the backend
            // again, since nothing compares against the current flag.
            set
            {
                if (value)
                {
                    bluetoothLE.InitBluetooth();
                }
                else
                {
                    bluetoothLE.ClearBluetooth();
                }

                isActive = value;
            }
        }

        public TransferServiceImpl(ILogger logger, IServiceConfig serviceConfig) : base(logger, serviceConfig)
        {
            // Any exception from creating the backend or attaching the handler is logged at Info
            // level and rethrown, so no service is built without its backend.
            try
            {
                bluetoothLE = new BluetoothLEImpl(logger, serviceConfig);
                // Subscribing here ties backend device events to the base handler for the lifetime
                // of this object; nothing in this class unsubscribes.
                bluetoothLE.DeviceNotification += OnDeviceNotification;
            }
            catch (Exception ex)
            {
                Logger.Info(ex);
                throw;
            }
        }

        public override IDevice? GetDeviceFromAddress(ulong deviceAddress)
        {
            return bluetoothLE.GetDeviceFromAddress(deviceAddress);
        }

        /// <summary>
        /// The result is never null: for an unknown address it has null Id and Name, Address 0 and
        /// IsConnected false, while CommsType is still filled from the backend.
        /// </summary>
        public override DeviceInfo GetDeviceInfoFromAddress(ulong deviceAddress)
        {            
            var device = bluetoothLE.GetDeviceFromAddress(deviceAddress);
            return new DeviceInfo() { Id = device?.DeviceId, Address = device?.DeviceAddress ?? 0, Name = device?.DeviceName, CommsType = this.GetCommsType(), IsConnected = device?.IsConnected() ?? false };
        }

        public override CommsType GetCommsType()
        {
            return bluetoothLE.GetCommsType();
        }

        /// <summary>
        /// The transmit size passes the configured MTU override to DataTransmission; the receive
        /// size takes no override, so the two sizes can differ.
        /// </summary>
        public override int GetTXMaxFrameSize()
        {
            return DataTransmission.GetTXMTULength(serviceConfig.OverrideMTUSize);
        }

        public override int GetRXMaxFrameSize()
        {
            return DataTransmission.GetRXMTULength();
        }


        /// <summary>
        /// The lookup only decides whether to log; the method returns false whether or not a device
        /// is found.
        /// </summary>
        public override bool IsMaintainConnection(ulong deviceAddress)
        {
            bool isMaintainConnection = false;
            if (bluetoothLE.GetDeviceFromAddress(deviceAddress) == null)
            {
                Logger.Debug("Not connected to any device");
            }

            return isMaintainConnection;
        }

        public override async Task SendCommand(ulong deviceAddress, GattServiceEndpointType gattServiceEndpointType, byte[] buffer)
        {
            // An unknown address is logged and the call completes without sending or throwing,
            // unlike SendStatus, which goes straight to the backend with no lookup.
            if (bluetoothLE.GetDeviceFromAddress(deviceAddress) != null)
            {
                // The delay is reapplied from configuration before every command, so a changed
                // TXDelayMS takes effect on the next send.
                bluetoothLE.SetDelay(serviceConfig.TXDelayMS);
                await bluetoothLE.SendCommand(deviceAddress, gattServiceEndpointType, buffer);
            }
            else
            {
                Logger.Debug("Not connected to any device");
            }
        }

        public override async Task SendStatus(ulong deviceAddress, byte[] buffer)
        {
            await bluetoothLE.SendStatus(deviceAddress, buffer);
            // Logged only after the awaited send returns, so the message is skipped if the send
            // throws.
            Logger.Debug("Status Sent");            
        }

       public override async Task<List<DeviceInfo>> GetAvailableDevices(bool showPairedDevices)
        {
            return await bluetoothLE.GetAvailableDevices(showPairedDevices);
        }

        public override async Task ShowPairedDevices(bool showPairedDevices)
        {
            await this.bluetoothLE.ShowPairedDevices(showPairedDevices);
        }

        public override async Task<List<DeviceInfo>> GetPairedDevices()
        {            
            return await bluetoothLE.GetPairedDevices();
        }

        public override async Task<string> GetIdFromAddress(ulong address)
        {
            return await this.bluetoothLE.GetIdFromAddress(address);
        }

        public override async Task<bool> IsAdapterSupported()
        {
            return await bluetoothLE.IsBluetoothLowEnergySupported();
        }
        public override async Task<string> GetBluetoothAdapterAddress()
        {
            return await bluetoothLE.GetBluetoothAdapterAddress();
        }
        public override void ResetAdapterStatus()
        {
            bluetoothLE.ResetAdapterStatus();
        }

        public override async Task<bool> GetAdapterStatus()
        {
            return await bluetoothLE.GetBluetoothStateAsync();
        }

        public override async Task EnableAdapter()
        {
            await bluetoothLE.ChangeBluetoothStateAsync(true);
        }

        public override async Task DisableAdapter()
        {
            await bluetoothLE.ChangeBluetoothStateAsync(false);
        }

        public override bool IsScanning()
        {
            return this.bluetoothLE.IsScanning();
        }
        public override async Task<bool> StartScanning(bool clear = false)
        {
            return await bluetoothLE.StartScanning(clear);
        }
        public override async Task StopScanning()
        {
            await bluetoothLE.StopScanning();
        }
        /// <summary>
        /// Scan ownership, suppression and restarts are kept by the backend; owner and reason
        /// strings pass through unchanged.
        /// </summary>
        public override async Task<bool> AcquireScan(string owner, bool clear = false)
        {
            return await bluetoothLE.AcquireScan(owner, clear);
        }
        public override async Task SuppressScan(string reason)
        {
            await bluetoothLE.SuppressScan(reason);
        }
        public override async Task ResumeScan(string reason)
        {
            await bluetoothLE.ResumeScan(reason);
        }
        public override async Task RestartScan(string reason)
        {
            await bluetoothLE.RestartScan(reason);
        }

        public override async Task<byte[]> ReadDeviceStatusRegister(ulong deviceAddress)
        {
            return await bluetoothLE.ReadDeviceStatusRegister(deviceAddress);
        }

        public override async Task ReleaseScan(string owner)
        {
            await bluetoothLE.ReleaseScan(owner);
        }



        public override bool IsWatching()
        {
            return bluetoothLE.IsWatcherRunning();
        }
        public override async Task StartWatcher(bool clear = false)
        {            
            await bluetoothLE.StartWatcher(clear);
        }
        /// <summary>
        /// The backend stop call is synchronous, so this task is already complete when it is
        /// returned.
        /// </summary>
        public override async Task StopWatcher()
        {            
            bluetoothLE.StopWatcher();
        }
        public override List<DeviceInfo> GetDeviceWatcherDevices()
        {
            return bluetoothLE.GetDeviceWatcherDevices();
        }

        public override async Task<bool> ConnectToDevice(ConnectionSettings connectionSettings)
        {
            // ConnectFido is static on DeviceBase, so it is set from configuration before each
            // connect and applies to every device, not just this address.
            DeviceBase.ConnectFido = serviceConfig.ConnectToFidoService;
            var result = await bluetoothLE.ConnectToDevice(connectionSettings.deviceAddress, connectionSettings.maxWaitTimeSeconds, connectionSettings.reconnect, connectionSettings.cancellationToken, connectionSettings.failOnSkipScan);
            // The base IsConnected check runs after the attempt, but the value returned is the
            // backend's connect result.
            this.IsConnected(connectionSettings.deviceAddress);
            return result;
        }

        public override bool IsDeviceConnecting(ulong deviceAddress)
        {
            return bluetoothLE.IsDeviceConnecting(deviceAddress);
        }

        public override async Task<bool> IsDeviceConnected(ulong deviceAddress)
        {
            return await this.bluetoothLE.IsDeviceConnected(deviceAddress);
        }

        public override async Task<bool> IsDevicePresent(ulong deviceAddress)
        {
            return await this.bluetoothLE.IsDeviceConnected(deviceAddress);
        }

        public override async Task<DeviceInfo> GetConnectedDeviceInfo(ulong bluetoothAddress)
        {
            return await bluetoothLE.GetConnectedDeviceInfo(bluetoothAddress);
        }

        public override bool DisconnectDevice(ulong deviceAddress)
        {
            return bluetoothLE.DisconnectDevice(deviceAddress);
        }

        public override async Task<bool> UnpairDevice(ulong deviceAddress)
        {
            return await this.bluetoothLE.UnpairDevice(deviceAddress);
        }

        public override async Task<List<DeviceInfo>> GetDevicesForServiceUUID()
        {
            return await this.bluetoothLE.GetDevicesForServiceUUID();
        }

        /// <summary>
        /// The keep-alive sends no bytes of its own; it raises the base packet notification for the
        /// address instead.
        /// </summary>
        protected override void SendKeepAlivePayload(ulong deviceAddress)
        {
            InvokePacketNotification(deviceAddress);
        }

    }
}
