/*
 * Adapts one BluetoothLEImpl object to the TransferServiceBase contract, forwarding device lookup,
 * scanning, watching, connection, pairing and adapter control to it. That object is created in the
 * constructor, and its device notifications are routed to OnDeviceNotification. Setting IsActive
 * to true initializes Bluetooth before the flag is stored. Commands wait for a configured TX delay
 * before sending, and connecting first copies a config flag into DeviceBase.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TransferService.Core.Interfaces;
using DorlaDex.Common.TransferService.Core;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Interfaces;
using DorlaDex.Common.TransferService.Core.Models;
using DorlaDex.Common.TransferService.BluetoothLE;
using DorlaDex.Common.TransferService.BluetoothLE.Consts;
using DorlaDex.Common.Utilities;

namespace DorlaDex.Common.TransferService.BluetoothLE
{
    /// <inheritdoc/>
    public class TransferServiceImpl : TransferServiceBase
    {
        /// <summary>
        /// Assigned once in the constructor and never replaced, so every member below can use it
        /// without a null check once construction succeeds.
        /// </summary>
        private BluetoothLEImpl bluetoothLE;
        private bool isActive;

        /// <inheritdoc/>
        public override bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                // InitBluetooth runs on every true assignment, even when already active; assigning
                // false only clears the flag and calls nothing on the BLE object.
                if (value)
                {
                    this.bluetoothLE.InitBluetooth();
                }

                // Stored after initialization, so if InitBluetooth throws, the exception escapes
                // first and the flag keeps its old value.
                isActive = value;
            }
        }

        /// <inheritdoc/>
        public TransferServiceImpl(ILogger logger, IServiceConfig serviceConfig) : base(logger, serviceConfig)
        {
            try
            {
                bluetoothLE = new BluetoothLEImpl(logger, serviceConfig);
                // No unsubscribe happens in this class, so the handler stays attached for as long
                // as the BLE object raises events.
                bluetoothLE.DeviceNotification += this.OnDeviceNotification;
            }
            catch (Exception ex)
            {
                // Logged and then rethrown with the original stack, so construction fails rather
                // than leaving an instance with a null bluetoothLE.
                this.Logger.Info(ex);
                throw;
            }
        }

        /// <inheritdoc/>
        public override IDevice GetDeviceFromAddress(ulong deviceAddress)
        {
            return this.bluetoothLE.GetDeviceFromAddress(deviceAddress);
        }

        /// <inheritdoc/>
        public override DeviceInfo GetDeviceInfoFromAddress(ulong deviceAddress)
        {
            IDevice device = this.bluetoothLE.GetDeviceFromAddress(deviceAddress);
            // Built even when no device matches. With a null device, Id and Name are null, Address
            // is 0 and IsConnected is false, so callers get an empty record instead of null.
            DeviceInfo deviceInfo = new DeviceInfo
            {
                Id = device?.DeviceId,
                Address = device?.DeviceAddress ?? 0,
                Name = device?.DeviceName,
                IsConnected = device?.IsConnected() ?? false,
            };

            return deviceInfo;
        }

        /// <inheritdoc/>
        public override CommsType GetCommsType()
        {
            return CommsType.BluetoothLE;
        }

        /// <inheritdoc/>
        public override int GetTXMaxFrameSize()
        {
            // The TX size passes the configured MTU override, while the RX size below always
            // passes 0.
            return DataTransmission.GetTXMTULength(serviceConfig.OverrideMTUSize);
        }

        /// <inheritdoc/>
        public override int GetRXMaxFrameSize()
        {
            return DataTransmission.GetRXMTULength(0);
        }

        /// <inheritdoc/>
        public override bool IsMaintainConnection(ulong deviceAddress)
        {
            bool isConnected = false;
            if (this.bluetoothLE.GetDeviceFromAddress(deviceAddress) == null)
            {
                this.Logger.Debug("Not connected to any device");
            }

            return isConnected;
        }

        /// <inheritdoc/>
        public override async Task SendCommand(ulong deviceAddress, GattServiceEndpointType gattServiceEndpointType, byte[] buffer)
        {
            // The address lookup acts as the connection check. Unknown addresses are only logged
            // and the method returns normally, so the caller cannot tell that the send was
            // skipped.
            if (this.bluetoothLE.GetDeviceFromAddress(deviceAddress) != null)
            {
                // wait MS between TX
                this.bluetoothLE.SetDelay(this.serviceConfig.TXDelayMS);
                // The delay is set on the BLE object right before each send, so a changed
                // TXDelayMS value applies from the next command.
                await this.bluetoothLE.SendCommand(deviceAddress, gattServiceEndpointType, buffer);
            }
            else
            {
                this.Logger.Debug("Not connected to any device");
            }

        }

        /// <inheritdoc/>
        public override async Task SendStatus(ulong deviceAddress, byte[] buffer)
        {
            // Unlike SendCommand, there is no device lookup and no delay here; the log line is
            // reached only if the send does not throw.
            await this.bluetoothLE.SendStatus(deviceAddress, buffer);
            this.Logger.Debug("Status Sent");
        }

        /// <inheritdoc/>
        public override async Task<List<DeviceInfo>> GetAvailableDevices(bool showPairedDevices)
        {
            return await this.bluetoothLE.GetAvailableDevices(showPairedDevices);
        }

        /// <inheritdoc/>
        public override async Task ShowPairedDevices(bool showPairedDevices)
        {
            await this.bluetoothLE.ShowPairedDevices(showPairedDevices);
        }

        /// <inheritdoc/>
        public override async Task<List<DeviceInfo>> GetPairedDevices()
        {
            return await this.bluetoothLE.GetPairedDevices();
        }

        /// <inheritdoc/>
        public override async Task<string> GetIdFromAddress(ulong address)
        {
            return await bluetoothLE.GetIdFromAddress(address);
        }

        /// <inheritdoc/>
        public override async Task<bool> IsBluetoothLowEnergySupported()
        {
            return await this.bluetoothLE.IsBluetoothLowEnergySupported();
        }

        /// <inheritdoc/>
        public override async Task<string> GetBluetoothAdapterAddress()
        {
            return await this.bluetoothLE.GetBluetoothAdapterAddress();
        }

        /// <inheritdoc/>
        public override void ResetAdapterStatus()
        {
            this.bluetoothLE.ResetAdapterStatus();
        }

        /// <inheritdoc/>
        public override async Task<bool> GetAdapterStatus()
        {
            return await this.bluetoothLE.GetBluetoothStateAsync();
        }

        /// <inheritdoc/>
        public override async Task EnableAdapter()
        {
            // Enabling and disabling share one state-change call, with true here and false below.
            await this.bluetoothLE.ChangeBluetoothStateAsync(true);
        }

        /// <inheritdoc/>
        public override async Task DisableAdapter()
        {
            await this.bluetoothLE.ChangeBluetoothStateAsync(false);
        }

        /// <inheritdoc/>
        public override bool IsScanning()
        {
            return this.bluetoothLE.IsScanning();
        }

        /// <inheritdoc/>
        public override async Task StartScanning(bool clear = false)
        {
            await this.bluetoothLE.StartScanning(clear);
        }

        /// <inheritdoc/>
        public override async Task StopScanning()
        {
            // The underlying stop is synchronous, so the returned Task is already complete when
            // this method returns.
            this.bluetoothLE.StopScanning();
        }

        /// <inheritdoc/>
        public override bool IsWatching()
        {
            return this.bluetoothLE.IsWatcherRunning();
        }

        /// <inheritdoc/>
        public override async Task StartWatcher(bool clear = false)
        {
            await this.bluetoothLE.StartWatcher(clear);
        }

        /// <inheritdoc/>
        public override async Task StopWatcher()
        {
            this.bluetoothLE.StopWatcher();
        }

        /// <inheritdoc/>
        public override List<DeviceInfo> GetDeviceWatcherDevices()
        {
            return this.bluetoothLE.GetDeviceWatcherDevices();
        }

        /// <inheritdoc/>
        public override async Task<bool> ConnectToDevice(ulong deviceAddress, int maxWaitTimeSeconds, bool reconnect, CancellationToken cancellationToken, bool failOnSkipScan = false)
        {
            // ConnectFido is static and shared by every DeviceBase, and it is refreshed from
            // config just before each connection attempt.
            DeviceBase.ConnectFido = serviceConfig.ConnectToFidoService;
            var result = await this.bluetoothLE.ConnectToDevice(deviceAddress, maxWaitTimeSeconds, reconnect, cancellationToken, failOnSkipScan);
            IsConnected(deviceAddress);
            // The value returned is the BLE layer's connect result; the IsConnected call above
            // does not change it.
            return result;
        }

        /// <inheritdoc/>
        public override bool IsDeviceConnecting(ulong deviceAddress)
        {
            return this.bluetoothLE.IsDeviceConnecting(deviceAddress);
        }

        /// <inheritdoc/>
        public override async Task<bool> IsDeviceConnected(ulong deviceAddress)
        {
            return await this.bluetoothLE.IsDeviceConnected(deviceAddress);
        }

        /// <inheritdoc/>
        public override async Task<DeviceInfo> GetConnectedDeviceInfo(ulong bluetoothAddress)
        {
            return await this.bluetoothLE.GetConnectedDeviceInfo(bluetoothAddress);
        }

        /// <inheritdoc/>
        public override void DisconnectDevice(ulong deviceAddress)
        {
            this.bluetoothLE.DisconnectDevice(deviceAddress);
        }

        /// <inheritdoc/>
        public override async Task<bool> UnpairDevice(ulong deviceAddress)
        {
            return await this.bluetoothLE.UnpairDevice(deviceAddress);
        }


        /// <inheritdoc/>
        public override async Task<List<DeviceInfo>> GetDevicesForServiceUUID()
        {
            return await this.bluetoothLE.GetDevicesForServiceUUID();
        }
    }
}
