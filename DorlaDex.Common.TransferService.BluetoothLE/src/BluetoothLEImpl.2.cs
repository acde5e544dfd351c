/*
 * Wraps the Windows Bluetooth LE stack: it caches the default adapter and radio, runs a passive
 * advertisement watcher and a paired-device watcher, and keeps in-memory lists of what those
 * report. The advertisement watcher keeps an entry per accepted address in
 * listAdvertisementDevice, guarded by deviceInformationLock, and a one-second timer drops entries
 * unseen for 120 seconds. GetAvailableDevices merges that list with a fresh paired-device query
 * and sorts by signal strength. Connecting goes through InitializeServiceAsync, which may scan
 * until the address shows up, then hands the system device to a Device object that moves from
 * listConnectingDevices to listConnectedDevices. Sends, status writes and disconnects look the
 * Device up in those lists, and notifications from every Device are re-raised on one
 * DeviceNotification event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using DorlaDex.Common.TransferService.BluetoothLE.Consts;
using DorlaDex.Common.TransferService.BluetoothLE.Models;

using DorlaDex.Common.TransferService.Core.Consts;
using DorlaDex.Common.TransferService.Core.Enum;
using TransferService.Core.Interfaces;
using DorlaDex.Common.TransferService.Core.Models;

using Windows.UI.Core;
using Windows.Devices.Enumeration;
using Windows.Foundation.Collections;
using Windows.Storage.Streams;
using Windows.Devices.Radios;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

using System.Runtime.InteropServices.WindowsRuntime;
using System.Timers;
using System.Diagnostics;
using Windows.Security.Cryptography;
using DorlaDex.Common.Utilities;

namespace DorlaDex.Common.TransferService.BluetoothLE
{
    public class BluetoothLEImpl
    {
        #region Variables

        /// <summary>
        /// Set by InitBluetooth once both watchers have been set up, so later calls skip the setup.
        /// </summary>
        private bool BluetoothInitDone = false;
        /// <summary>
        /// Filled lazily by InitBluetoothRadio and kept until ResetAdapterStatus clears it, so the
        /// next radio call fetches it again.
        /// </summary>
        private BluetoothAdapter bluetoothAdapter = null;
        private Radio bluetoothRadio = null;
        /// <summary>
        /// Cached radio state, read by GetBluetoothStateAsync and StartScanning instead of asking
        /// the radio; it changes only in BluetoothRadio_StateChanged and ResetAdapterStatus.
        /// </summary>
        private RadioState bluetoothRadioState = RadioState.Unknown;

        /// <summary>
        /// Cleared at each watcher start and set by the first advertisement that arrives after it.
        /// </summary>
        private bool advertisementReceived = false;
        private BluetoothLEAdvertisementWatcher advertisementWatcher = null;
        /// <summary>
        /// Fires every second while scanning to prune stale advertisement entries; started and
        /// stopped together with the advertisement watcher.
        /// </summary>
        private System.Timers.Timer advertisementWatcherTimer = null;

        /// <summary>
        /// Null until InitBluetooth creates it; StartWatcher and StopWatcher do nothing while it is
        /// null.
        /// </summary>
        public DeviceWatcher DeviceWatcher { get; set; }

        /// <summary>
        /// Devices reported by the device watcher that pass the vendor prefix check;
        /// StartWatcher(true) replaces it with an empty list.
        /// </summary>
        private List<DeviceInfo> listDiscoveredDevices = new List<DeviceInfo>();
        /// <summary>
        /// Guards listAdvertisementDevice between the Received handler and the prune timer, which
        /// can run on different threads.
        /// </summary>
        private object deviceInformationLock = new object();
        /// <summary>
        /// Accepted advertisements per address since the current scan started; every
        /// StartAdvertisementWatcher call starts a new dictionary.
        /// </summary>
        private Dictionary<ulong, uint> listAdvertisementTotalCount = new Dictionary<ulong, uint>();

        /// <summary>
        /// Devices whose connection is in progress; InitializeServiceAsync adds a device here and
        /// removes it once its connect attempt ends.
        /// </summary>
        private List<Device> listConnectingDevices = new List<Device>();
        /// <summary>
        /// Devices whose connect succeeded; GetDeviceFromAddress searches only this list, so sends
        /// and status writes reach only these.
        /// </summary>
        private List<Device> listConnectedDevices = new List<Device>();

        /// <summary>
        /// Set by ShowPairedDevices; a false value leaves the last paired list in place.
        /// </summary>
        private bool showPairedDevices { get; set; }
        private object pairedDevicesLock = new object();
        /// <summary>
        /// Snapshot from the last GetPairedDevices call, rebuilt as a new list under
        /// pairedDevicesLock; UnpairDevice removes entries from it.
        /// </summary>
        private List<DeviceInfo> listPairedDevices = new List<DeviceInfo>();
        /// <summary>
        /// One entry per accepted advertising address, holding the newest signal strength, time
        /// stamp and packet count.
        /// </summary>
        private List<AdvertisementDevice> listAdvertisementDevice = new List<AdvertisementDevice>();


        private ILogger Logger;
        /// <summary>
        /// Passed to each Device created in InitializeServiceAsync.
        /// </summary>
        private IServiceConfig serviceConfig;

        #endregion


        #region "Init"


        /// <summary>
        /// Only stores the logger and config; no Bluetooth calls happen until InitBluetooth or one
        /// of the async radio methods runs.
        /// </summary>
        public BluetoothLEImpl(ILogger Logger, IServiceConfig serviceConfig)
        {
            Init(Logger);
            this.serviceConfig = serviceConfig;
        }

        /// <summary>
        /// Extra device properties requested for the paired query, the device watcher and the
        /// service query; GetDeviceMacAddress, GetSignalStrength, GetIsConnected and
        /// GetIsConnectable read them back by the same keys.
        /// </summary>
        string[] GetPropertiesToRetrieve = {
                                            DeviceInformationProperties.ContainerId,
                                            DeviceInformationProperties.FriendlyName,
                                            DeviceInformationProperties.DeviceAddress,
                                            DeviceInformationProperties.SignalStrength,
                                            DeviceInformationProperties.IsConnected,
                                            DeviceInformationProperties.IsConnectable,
                                            DeviceInformationProperties.Connected,
                                            DeviceInformationProperties.IsPaired,
                                            DeviceInformationProperties.CanPair,
                                        };


        private void Init(ILogger Logger)
        {
            this.Logger = Logger;
        }

        /// <summary>
        /// Creates and wires both watchers without starting either; scanning begins through
        /// StartScanning and StartWatcher.
        /// </summary>
        public async Task InitBluetooth()
        {
            // Both inits are awaited, so the flag is set only once the watchers exist; a failed
            // init faults the returned task and a later call tries again.
            if (BluetoothInitDone == false)
            {
                await InitAdvertisementWatcher();
                await InitDeviceWatcher();

                BluetoothInitDone = true;
            }
        }

        /// <summary>
        /// When the adapter supports LE, builds the advertisement watcher and its prune timer and
        /// subscribes their handlers; otherwise the watcher stays null and
        /// StartAdvertisementWatcher tries this setup again on its next call.
        /// </summary>
        private async Task InitAdvertisementWatcher()
        {
            await InitBluetoothRadio();

            if (await IsBluetoothLowEnergySupported())
            {
                advertisementWatcher = new BluetoothLEAdvertisementWatcher();

                // Passive scanning sends no scan requests, so only the devices' own advertising
                // packets are received.
                advertisementWatcher.ScanningMode = BluetoothLEScanningMode.Passive;

                advertisementWatcher.Received += AdvertisementWatcher_Received;
                advertisementWatcher.Stopped += AdvertisementWatcher_Stopped;

                // AutoReset keeps the one-second interval repeating until Stop is called; the
                // timer is not started here.
                advertisementWatcherTimer = new System.Timers.Timer(1000);
                advertisementWatcherTimer.AutoReset = true;
                advertisementWatcherTimer.Elapsed += AdvertisementWatcherTimer_Elapsed;
            }
            else
            {
                Logger.Error("Bluetooth Low Energy is not supported");
            }
        }

        /// <summary>
        /// Creates the device watcher for paired LE devices, returning the requested properties, as
        /// association endpoint containers, and wires its five events; starting it is left to
        /// StartWatcher.
        /// </summary>
        private async Task InitDeviceWatcher()
        {
            await InitBluetoothRadio();

            if (await IsBluetoothLowEnergySupported())
            {
                DeviceWatcher = DeviceInformation.CreateWatcher(BluetoothLEDevice.GetDeviceSelectorFromPairingState(true), GetPropertiesToRetrieve, DeviceInformationKind.AssociationEndpointContainer);
                DeviceWatcher.Added += DeviceWatcher_DeviceAdded;
                DeviceWatcher.Updated += DeviceWatcher_DeviceUpdated;
                DeviceWatcher.Removed += DeviceWatcher_DeviceRemoved;
                DeviceWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;
                DeviceWatcher.Stopped += DeviceWatcher_Stopped;
            }
            else
            {
                Logger.Error("Bluetooth Low Energy is not supported");
            }
        }

        #endregion

        #region "Radio & Advertise Handling"

        /// <summary>
        /// Requests radio access on every call, but fetches the adapter and the radio only while
        /// their fields are null, so later calls reuse the cached objects. StateChanged is
        /// subscribed only when a radio is first obtained. Failures are logged, not thrown, so
        /// callers test the fields for null afterwards.
        /// </summary>
        private async Task InitBluetoothRadio()
        {
            try
            {
                var result = await Radio.RequestAccessAsync();

                // Any access status other than Allowed leaves the cached adapter and radio as they
                // were.
                if (result == Windows.Devices.Radios.RadioAccessStatus.Allowed)
                {
                    if (bluetoothAdapter == null)
                    {
                        bluetoothAdapter = await BluetoothAdapter.GetDefaultAsync();
                    }

                    if (bluetoothAdapter != null)
                    {
                        if (bluetoothRadio == null)
                        {
                            // The radio is fetched only once an adapter exists; a missing adapter
                            // leaves the radio null too.
                            bluetoothRadio = await bluetoothAdapter.GetRadioAsync();
                            if (bluetoothRadio != null)
                            {
                                bluetoothRadioState = bluetoothRadio.State;
                                Logger.Info(string.Format("{0} {1}", bluetoothRadio.Name, bluetoothRadio.State));

                                bluetoothRadio.StateChanged += BluetoothRadio_StateChanged;
                            }
                            else
                            {
                                Logger.Error("bluetoothRadio null");
                            }
                        }
                    }
                    else
                    {
                        Logger.Error("bluetoothAdapter null");
                    }
                }
                else
                {
                    Logger.Error(string.Format("RequestAccessAsync access {0}", result));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("InitBluetoothRadio " + ex.Message);
            }
        }

        /// <summary>
        /// Restarts scanning, with the advertisement list cleared, when the radio turns On from any
        /// other recorded state; any non-On state stops scanning. Example: Off then On gives
        /// radioStateChange true, a one-second wait, then StartScanning(true); a repeated On event
        /// finds the recorded state already On and does nothing.
        /// </summary>
        private async void BluetoothRadio_StateChanged(Radio sender, object args)
        {
            Logger.Info(String.Format("BluetoothRadio_StateChanged {0}", sender.State));

            // Computed before the field is overwritten, so it compares the new state with the
            // previous one.
            bool radioStateChange = (bluetoothRadioState != RadioState.On);
            bluetoothRadioState = sender.State;

            if (sender.State == RadioState.On)
            {
                if (radioStateChange)
                {
                    await Task.Delay(1000); //waitd for stablilize radio state, 1 wasnt enough
                    await StartScanning(true);
                }
            }
            else
            {
                StopScanning();
            }
        }

        /// <summary>
        /// Runs the radio setup first, so it also serves as a lazy init; it returns false when no
        /// adapter could be obtained.
        /// </summary>
        public async Task<bool> IsBluetoothLowEnergySupported()
        {
            bool bleSupported = false;
            await InitBluetoothRadio();
            if (bluetoothAdapter != null)
            {
                bleSupported = bluetoothAdapter.IsLowEnergySupported;
            }
            return bleSupported;
        }

        public async Task<string> GetBluetoothAdapterAddress()
        {
            // Returned unchanged as an empty string when no adapter is available.
            string bluetoothAddress = string.Empty;
            await InitBluetoothRadio();
            if (bluetoothAdapter != null)
            {
                bluetoothAddress = bluetoothAdapter.BluetoothAddress.ToString("x12");
                // Groups the hex text into byte pairs. An address of 0x1A2B3C4D5E6F gives
                // "1a:2b:3c:4d:5e:6f". Leading zero bytes are padded, so there are always six
                // pairs.
                bluetoothAddress = string.Join(":", Enumerable.Range(0, bluetoothAddress.Length / 2).Select(i => bluetoothAddress.Substring(i * 2, 2)));
            }
            return bluetoothAddress;
        }

        /// <summary>
        /// Only drops the cached adapter, radio and state; watchers and device lists are left
        /// untouched, and the next radio call fetches everything again.
        /// </summary>
        public void ResetAdapterStatus()
        {
            bluetoothAdapter = null;
            bluetoothRadio = null;
            bluetoothRadioState = RadioState.Unknown;
        }


        /// <summary>
        /// Runs the radio setup only when no radio is cached, then reports the cached state field
        /// rather than reading the radio directly; false when there is no radio.
        /// </summary>
        public async Task<bool> GetBluetoothStateAsync()
        {
            bool radioState = false;
            if (bluetoothRadio == null)
            {
                await InitBluetoothRadio();
            }
            if (bluetoothRadio != null)
            {
                radioState = (bluetoothRadioState == RadioState.On);
            }
            return radioState;
        }

        /// <summary>
        /// Sets the radio On for true and Off for false; the resulting StateChanged event then
        /// starts or stops scanning. Does nothing when no radio can be obtained.
        /// </summary>
        public async Task ChangeBluetoothStateAsync(bool bluetoothState)
        {
            await InitBluetoothRadio();
            if (bluetoothRadio != null)
            {
                if (bluetoothState)
                {
                    await bluetoothRadio.SetStateAsync(RadioState.On);
                }
                else
                {
                    await bluetoothRadio.SetStateAsync(RadioState.Off);
                }
            }
        }

        #endregion

        #region "Scanning"

        /// <summary>
        /// False while the advertisement watcher has not been created.
        /// </summary>
        public bool IsScanning()
        {
            return (advertisementWatcher != null) && (advertisementWatcher.Status == BluetoothLEAdvertisementWatcherStatus.Started);
        }

        /// <summary>
        /// Starts the advertisement watcher only when the cached radio state is On; errors are
        /// logged and not rethrown. Passing clear as true also empties the advertisement list.
        /// </summary>
        public async Task StartScanning(bool clear = false)
        {
            if (await GetBluetoothStateAsync())
            {
                try
                {
                    await StartAdvertisementWatcher(clear);
                }
                catch (Exception ex)
                {
                    Logger.Error("StartScanning " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Stops the advertisement watcher and its prune timer; the device watcher keeps running.
        /// </summary>
        public void StopScanning()
        {
            StopAdvertisementWatcher();
        }

        #endregion

        #region "Paired Devices"

        /// <summary>
        /// Stores the flag and refreshes the paired list only when it is true; a false value leaves
        /// the previous list in place.
        /// </summary>
        public async Task ShowPairedDevices(bool showPairedDevices)
        {
            this.showPairedDevices = showPairedDevices;

            if (this.showPairedDevices)
            {
                await GetPairedDevices();
            }
        }
        /// <summary>
        /// Queries the system once for paired LE devices and rebuilds listPairedDevices from the
        /// results under its lock; records that GetDeviceInfo cannot convert come back null and are
        /// skipped. The list field itself is returned, not a copy.
        /// </summary>
        public async Task<List<DeviceInfo>> GetPairedDevices()
        {
            DeviceInformationCollection devices = await DeviceInformation.FindAllAsync(BluetoothLEDevice.GetDeviceSelectorFromPairingState(true), GetPropertiesToRetrieve);

            lock (pairedDevicesLock)
            {
                // A new list is assigned instead of clearing the old one, so a caller holding the
                // previous result is not affected by this rebuild.
                listPairedDevices = new List<DeviceInfo>();

                if (devices != null)
                {
                    devices.ToList().ForEach(x =>
                    {
                        DeviceInfo deviceInfo = GetDeviceInfo(x);
                        if (deviceInfo != null)
                        {
                            listPairedDevices.Add(deviceInfo);
                        }  
                    });
                }
            }

            return listPairedDevices;
        }

        #endregion

        #region "Advertisement"

        /// <summary>
        /// Resets the per-address counts, and the device list too when clear is true, then creates
        /// the watcher if needed, stops it, waits for a pending stop to finish, and starts it again
        /// with the prune timer restarted.
        /// </summary>
        private async Task StartAdvertisementWatcher(bool clear = false)
        {

            if (clear == true)
            {
                listAdvertisementDevice = new List<AdvertisementDevice>();
            }
            listAdvertisementTotalCount = new Dictionary<ulong, uint>();

            if (advertisementWatcher == null)
            { 
                await InitAdvertisementWatcher();
            }
            if (advertisementWatcher != null)
            {
                StopAdvertisementWatcher();

                advertisementReceived = false;

                // maxTries works out to 2 / 0.5 = 4, so a watcher stuck in Stopping is waited on
                // for at most four 500 ms delays.
                double maxWaitTimeSeconds = 2; //must wait to get all devices
                int waitDelayMs = 500;
                double maxTries = maxWaitTimeSeconds / (waitDelayMs / 1000.0);

                int tryCount = 0;

                // While the status is Started the loop waits without counting; the try counter
                // advances only while the status is Stopping, because the || and && short-circuit.
                // Any other status ends the wait at once.
                while ((advertisementWatcher.Status == BluetoothLEAdvertisementWatcherStatus.Started)
                    || ((advertisementWatcher.Status == BluetoothLEAdvertisementWatcherStatus.Stopping)
                        && tryCount++ < maxTries))
                {
                    Logger.Info(string.Format("advertisementWatcher.Status {0}", advertisementWatcher.Status));
                    await Task.Delay(waitDelayMs);
                }

                try
                {
                    // A failed Start is logged at debug level only, and the timer below is still
                    // restarted.
                    advertisementWatcher.Start();
                }
                catch (Exception ex)
                {
                    Logger.Debug("AdvertisementWatcher_Started Exception " + ex.Message);
                }

                // Stopping before starting restarts the interval, so the first prune runs one
                // second after this scan starts.
                advertisementWatcherTimer.Stop();
                advertisementWatcherTimer.Start();
            }

            // The paired-device query is started without awaiting it, so this method can return
            // before listPairedDevices has been rebuilt.
            GetPairedDevices();
        }

        /// <summary>
        /// Calls Stop only on a watcher in the Started state; in every other state only the prune
        /// timer is stopped. A failing Stop is logged at debug level.
        /// </summary>
        private void StopAdvertisementWatcher()
        {
            if (advertisementWatcher != null)
            {
                if (advertisementWatcher.Status == BluetoothLEAdvertisementWatcherStatus.Started)
                {
                    try
                    {
                        advertisementWatcher.Stop();
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("AdvertisementWatcher_Stopped Exception " + ex.Message);
                    }
                }

                advertisementWatcherTimer.Stop();
            }
        }

        /// <summary>
        /// Accepts an advertisement only when the address is nonzero, its uppercase hex text starts
        /// with GattGUID.VendorOIU and the signal is above -127 dBm. ToString("X") drops leading
        /// zeros: 0x1A2B3C4D5E6F gives "1A2B3C4D5E6F", but an address whose top byte is zero gives
        /// only eleven or fewer digits, so the prefix is matched against the shortened text.
        /// </summary>
        private void AdvertisementWatcher_Received(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            if (advertisementReceived == false)
            {
                advertisementReceived = true;
            }

            try
            {
                ulong deviceMacAddress = args.BluetoothAddress;
                string sdeviceMacAddress = deviceMacAddress.ToString("X");

                if ((deviceMacAddress > 0)
                    && (sdeviceMacAddress.StartsWith(GattGUID.VendorOIU))
                    && (args.RawSignalStrengthInDBm > -127)
                    )
                {
                    string deviceName = StringHelper.GetCleanString(args.Advertisement.LocalName);

                    // Counts every accepted packet for the address since the current scan started.
                    if (listAdvertisementTotalCount.ContainsKey(deviceMacAddress))
                    {
                        listAdvertisementTotalCount[deviceMacAddress] = listAdvertisementTotalCount[deviceMacAddress] + 1;
                    }
                    else
                    {
                        listAdvertisementTotalCount.Add(deviceMacAddress, 1);
                    }

                    // The list is shared with the prune timer, so the lookup and the add or update
                    // happen under deviceInformationLock.
                    lock (deviceInformationLock)
                    {
                        AdvertisementDevice advertisementDevice = listAdvertisementDevice.FirstOrDefault(x => x.Address == deviceMacAddress);

                        if (advertisementDevice == null)
                        {
                            // A new entry takes the advertisement's own time stamp; later packets
                            // overwrite it with the local clock at handling time, and the prune
                            // timer ages entries from this value.
                            AdvertisementDevice newadvertisementDevice = new AdvertisementDevice
                            {
                                Name = deviceName,
                                Address = deviceMacAddress,
                                RawSignalStrengthInDBm = args.RawSignalStrengthInDBm,
                                Timestamp = args.Timestamp,
                                Count = 1
                            };

                            listAdvertisementDevice.Add(newadvertisementDevice);
                            Logger.Debug(String.Format("AdvertisementWatcher_Received {0} {1}dB", deviceName, args.RawSignalStrengthInDBm));
                        }
                        else
                        {
                            advertisementDevice.RawSignalStrengthInDBm = args.RawSignalStrengthInDBm;
                            advertisementDevice.Timestamp = DateTime.Now;
                            advertisementDevice.Count++;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Debug("AdvertisementWatcher_Received Exception - " + ex.Message);
                Logger.Debug(ex.ToString());
            }
        }

        /// <summary>
        /// Only logs a stop that ended with an error; the watcher is not restarted here.
        /// </summary>
        private void AdvertisementWatcher_Stopped(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementWatcherStoppedEventArgs args)
        {
            if (args.Error != BluetoothError.Success)
            {
                Logger.Debug(String.Format("AdvertisementWatcher_Stopped Error {0}", args.Error));
            }
        }

        /// <summary>
        /// Runs on each timer tick and removes advertisement entries whose last time stamp is more
        /// than 120 seconds old. An entry last seen at time t is still kept when a tick lands
        /// exactly at t + 120 s, because the test is a strict less-than, and is removed at the
        /// first tick after that.
        /// </summary>
        private void AdvertisementWatcherTimer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            var dateTimeNow = DateTime.Now;
            int secondsSinceLastAdvertisement = 120;
            try
            {
                lock (deviceInformationLock)
                {
                    listAdvertisementDevice.Where(x => x.Timestamp.AddSeconds(secondsSinceLastAdvertisement) < dateTimeNow).ToList();

                    listAdvertisementDevice.RemoveAll(x => x.Timestamp.AddSeconds(secondsSinceLastAdvertisement) < dateTimeNow);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("AdvertisementWatcherTimer_Elapsed " + ex.Message);
            }
        }

        #endregion

        #region "Watcher"

        /// <summary>
        /// With clear true the discovered list is replaced first. Start is called only when the
        /// watcher is in Created, Stopped or Aborted; a null watcher counts as started, so nothing
        /// starts before InitBluetooth.
        /// </summary>
        public async Task StartWatcher(bool clear = false)
        {
            Logger.Debug("StartWatcher");

            if (clear == true)
            {
                listDiscoveredDevices = new List<DeviceInfo>();
            }

            if (!IsWatcherStarted(DeviceWatcher))
            {
                DeviceWatcher.Start();
            }
        }


        public void StopWatcher()
        {
            Logger.Debug("StopWatcher");
            // Stop is valid only on a watcher that is started or has completed enumeration.
            if (DeviceWatcher?.Status == DeviceWatcherStatus.Started || DeviceWatcher?.Status == DeviceWatcherStatus.EnumerationCompleted)
            {
                DeviceWatcher.Stop();
            }
        }

        /// <summary>
        /// Used by the device watcher handlers to ignore events from a watcher that is no longer
        /// active.
        /// </summary>
        bool IsWatcherStarted(DeviceWatcher watcher)
        {
            // A null watcher counts as started, so StartWatcher skips Start when it is null.
            // EnumerationCompleted and Stopping also count as started.
            if ((watcher == null) || ((watcher.Status != DeviceWatcherStatus.Created) && (watcher.Status != DeviceWatcherStatus.Stopped)
                  && (watcher.Status != DeviceWatcherStatus.Aborted)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike IsWatcherStarted, a null watcher reports false here; Stopping still counts as
        /// running.
        /// </summary>
        public bool IsWatcherRunning()
        {
            bool watcherRunning = false;

            if (DeviceWatcher != null)
            {
                switch (DeviceWatcher.Status)
                {
                    case DeviceWatcherStatus.Started:
                    case DeviceWatcherStatus.EnumerationCompleted:
                    case DeviceWatcherStatus.Stopping:
                        watcherRunning = true;
                        break;
                    case DeviceWatcherStatus.Created:
                    case DeviceWatcherStatus.Aborted:
                    case DeviceWatcherStatus.Stopped:
                        break;
                }
            }

            return watcherRunning;
        }

        /// <summary>
        /// True when either the connected or the connectable property reads true; a missing key
        /// counts as false, because the value is only converted when the key exists.
        /// </summary>
        bool IsConnectable(IReadOnlyDictionary<string, object> properties)
        {
            object isConnectedValue = null;
            bool isConnected = false;
            if (properties.ContainsKey(DeviceInformationProperties.IsConnected))
            {
                properties.TryGetValue(DeviceInformationProperties.IsConnected, out isConnectedValue);
                isConnected = Convert.ToBoolean(isConnectedValue);
            }

            object isConnectableValue = null;
            bool isConnectable = false;
            if (properties.ContainsKey(DeviceInformationProperties.IsConnectable))
            {
                properties.TryGetValue(DeviceInformationProperties.IsConnectable, out isConnectableValue);
                isConnectable = Convert.ToBoolean(isConnectableValue);
            }

            Logger.Debug(string.Format("isConnected {0} isConnectable {1}", isConnectedValue, isConnectableValue));
            bool result = (isConnected || isConnectable);
            return result;
        }

        /// <summary>
        /// Keeps only devices whose colon-separated address, with colons removed and upper-cased,
        /// starts with GattGUID.VendorOIU; "aa:bb:cc:dd:ee:ff" becomes "AABBCCDDEEFF". Unlike the
        /// advertisement path, leading zeros stay in this text. A device already listed under the
        /// same numeric address gets its Id filled in only if it had none.
        /// </summary>
        private async void DeviceWatcher_DeviceAdded(DeviceWatcher sender, DeviceInformation deviceInformation)
        {
            if (IsWatcherStarted(sender))
            {
                var properties = deviceInformation.Properties;
                string deviceAddress = GetDeviceMacAddress(properties);

                if (deviceAddress.Replace(":", "").ToUpper().StartsWith(GattGUID.VendorOIU))
                {
                    DeviceInfo deviceInfo = GetDeviceInfo(deviceInformation);

                    var rer = listDiscoveredDevices.FirstOrDefault(x => x.Address == deviceInfo.Address);

                    if (rer == null)
                    {
                        listDiscoveredDevices.Add(deviceInfo);
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(rer.Id))
                        {
                            rer.Id = deviceInformation.Id;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the listed device by watcher Id and updates its flags only when the update carries
        /// a connection property at all; without that check, a missing key would read as false and
        /// clear flags set earlier.
        /// </summary>
        private async void DeviceWatcher_DeviceUpdated(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            if (IsWatcherStarted(sender))
            {
                DeviceInfo deviceInfo = listDiscoveredDevices.FirstOrDefault(x => x.Id == deviceInfoUpdate.Id);
                if (deviceInfo != null)
                {
                    bool isConnectedUpdate = (deviceInfoUpdate.Properties.ContainsKey(DeviceInformationProperties.IsConnected)
                                                || deviceInfoUpdate.Properties.ContainsKey(DeviceInformationProperties.IsConnectable));
                    bool isConnected = GetIsConnected(deviceInfoUpdate.Properties);
                    bool isConnectable = GetIsConnectable(deviceInfoUpdate.Properties);

                    /* Workaround for problem where the IsConnectable status is not available, causing watchers not to fire when app started, use DeviceWatcher_DeviceAdded and set isconnectable to true about isConnected */
                    if (isConnectedUpdate)
                    {
                        // A connected device is also marked connectable, even when the connectable
                        // property is absent or false.
                        deviceInfo.IsConnectable = isConnectable || isConnected;
                        deviceInfo.IsConnected = isConnected;
                    }
                }
            }
        }

        /// <summary>
        /// Only logs the removal; the entry stays in listDiscoveredDevices.
        /// </summary>
        private async void DeviceWatcher_DeviceRemoved(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            if (IsWatcherStarted(sender))
            {
                Logger.Debug("Watcher_DeviceRemoved " + deviceInfoUpdate.Id);
            }
        }

        private async void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object obj)
        {
            Logger.Debug("Watcher_EnumerationCompleted");
        }

        private async void DeviceWatcher_Stopped(DeviceWatcher sender, object obj)
        {
            Logger.Debug("Watcher_Stopped");
        }

        /// <summary>
        /// Returns the live list; after StartWatcher(true) replaces it, a list returned earlier no
        /// longer receives watcher updates.
        /// </summary>
        public List<DeviceInfo> GetDeviceWatcherDevices()
        {
            return listDiscoveredDevices;
        }

        #endregion

        #region "Available Devices"

        /// <summary>
        /// Builds an entry from advertisement data alone, marked as advertising and connectable but
        /// not connected. SecondsLastUpdated is the age of the last packet, such as 3.2 for a
        /// packet seen 3.2 seconds ago. IsPaired is copied from the paired snapshot when the
        /// address is there and otherwise keeps the DeviceInfo default.
        /// </summary>
        private DeviceInfo GetDeviceInfo(AdvertisementDevice advertisementDevice)
        {
            DeviceInfo deviceInfo = null;

            if (advertisementDevice != null)
            {
                double secondSinceLastsecSinceLastAdvUpdated = (DateTime.Now - advertisementDevice.Timestamp).TotalSeconds;
            
                deviceInfo = new DeviceInfo()
                {
                    Address = advertisementDevice.Address,
                    Name = advertisementDevice.Name,
                    SignalStrength = advertisementDevice.RawSignalStrengthInDBm.ToString(),
                    IsAdvertising = true,
                    IsConnectable = true,
                    IsConnected = false,
                    SecondsLastUpdated = secondSinceLastsecSinceLastAdvUpdated,
                    Count = advertisementDevice.Count
                };

                var pairedDevice = listPairedDevices.FirstOrDefault(x => x.Address == advertisementDevice.Address);
                if (pairedDevice != null)
                {
                    deviceInfo.IsPaired = pairedDevice.IsPaired;
                }
            }

            return deviceInfo;
        }
        /// <summary>
        /// Returns the address property as text, such as "aa:bb:cc:dd:ee:ff", or an empty string
        /// when the property is missing.
        /// </summary>
        private string GetDeviceMacAddress(IReadOnlyDictionary<string, object> Properties)
        {
            string deviceMacAddress = "";
            if (Properties.ContainsKey(DeviceInformationProperties.DeviceAddress))
            {
                object deviceMacAddressObject = null;
                Properties.TryGetValue(DeviceInformationProperties.DeviceAddress, out deviceMacAddressObject);
                deviceMacAddress = Convert.ToString(deviceMacAddressObject);
            }
            return deviceMacAddress;
        }

        /// <summary>
        /// Turns the address text into a number: "aa:bb:cc:dd:ee:ff" becomes "AABBCCDDEEFF" and
        /// then 0xAABBCCDDEEFF. A missing address gives 0, and text that is not hex makes
        /// Convert.ToUInt64 throw.
        /// </summary>
        private ulong GetDeviceAddress(IReadOnlyDictionary<string, object> Properties)
        {
            string deviceMacAddress = GetDeviceMacAddress(Properties);

            ulong bluetoothAddress = 0;

            if (!string.IsNullOrEmpty(deviceMacAddress))
            {
                deviceMacAddress = deviceMacAddress.Replace(":", "").ToUpper();

                bluetoothAddress = Convert.ToUInt64(deviceMacAddress, 16);
            }

            return bluetoothAddress;
        }

        /// <summary>
        /// Returns the signal strength property as text, or an empty string when it is missing or
        /// null; GetAvailableDevices later parses this text to sort by signal strength.
        /// </summary>
        private string GetSignalStrength(IReadOnlyDictionary<string, object> Properties)
        {
            object rssiObject = null;
            string rssi = "";
            if (Properties.ContainsKey(DeviceInformationProperties.SignalStrength))
            {
                Properties.TryGetValue(DeviceInformationProperties.SignalStrength, out rssiObject);

                rssi = Convert.ToString(rssiObject);
            }

            if (String.IsNullOrEmpty(rssi))
            {
                return "";
            }

            return rssi;
        }
        /// <summary>
        /// Missing key or null value gives false.
        /// </summary>
        private bool GetIsConnected(IReadOnlyDictionary<string, object> Properties)
        {
            object isConnectedValue = null;
            bool isConnected = false;
            if (Properties.ContainsKey(DeviceInformationProperties.IsConnected))
            {
                Properties.TryGetValue(DeviceInformationProperties.IsConnected, out isConnectedValue);
                isConnected = Convert.ToBoolean(isConnectedValue);
            }

            return isConnected;
        }

        /// <summary>
        /// Missing key or null value gives false.
        /// </summary>
        private bool GetIsConnectable(IReadOnlyDictionary<string, object> Properties)
        {
            object isConnectableValue = null;
            bool isConnectable = false;
            if (Properties.ContainsKey(DeviceInformationProperties.IsConnectable))
            {
                Properties.TryGetValue(DeviceInformationProperties.IsConnectable, out isConnectableValue);
                isConnectable = Convert.ToBoolean(isConnectableValue);
            }

            return isConnectable;
        }
        /// <summary>
        /// Combines the system record with any advertisement entry of the same numeric address:
        /// IsAdvertising, Count and SecondsLastUpdated come from that entry and are false, 0 and 0
        /// without one. IsPaired needs the device to be paired and no longer pairable. Any
        /// exception, such as an address parse failure, is logged and gives null.
        /// </summary>
        private DeviceInfo GetDeviceInfo(DeviceInformation deviceInformation)
        {
            DeviceInfo deviceInfo = null;
            try
            {
                if (deviceInformation != null)
                {
                    IReadOnlyDictionary<string, object> properties = deviceInformation.Properties;

                    ulong bluetoothAddress = GetDeviceAddress(properties);

                    string rssi = GetSignalStrength(properties);
                    bool isConnected = GetIsConnected(properties);
                    bool isConnectable = GetIsConnectable(properties);

                    var advertisementDevice = listAdvertisementDevice.FirstOrDefault(x => x.Address == bluetoothAddress);

                    DateTime now = DateTime.Now;
                    double secondsSinceLastAdvUpdated = 0;
                    if (advertisementDevice != null)
                    {
                        secondsSinceLastAdvUpdated = (now - advertisementDevice.Timestamp).TotalSeconds;
                    }

                    deviceInfo = new DeviceInfo()
                    {
                        Id = deviceInformation.Id,
                        Address = bluetoothAddress,
                        Name = deviceInformation.Name,
                        SignalStrength = rssi,
                        IsPaired = (deviceInformation.Pairing.IsPaired && !deviceInformation.Pairing.CanPair),
                        IsAdvertising = (advertisementDevice != null),
                        IsConnectable = (isConnectable | isConnected),
                        IsConnected = isConnected,
                        SecondsLastUpdated = secondsSinceLastAdvUpdated,
                        Count = advertisementDevice?.Count ?? 0
                    };
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetDeviceInfo " + ex.Message);
            }

            return deviceInfo;
        }
        /// <summary>
        /// Builds the entry from the device's DeviceInformation, then replaces the address read
        /// from the properties with the device's own numeric address. A null device gives null.
        /// </summary>
        private DeviceInfo GetDeviceInfo(BluetoothLEDevice bluetoothLEDevice)
        {
            DeviceInfo deviceInfo = GetDeviceInfo(bluetoothLEDevice?.DeviceInformation);
            if (deviceInfo != null)
            {
                deviceInfo.Address = bluetoothLEDevice.BluetoothAddress;
            }

            return deviceInfo;
        }

        /// <summary>
        /// Refreshes the paired snapshot when asked, lists every advertising device, then adds
        /// paired devices that are not advertising, and sorts the result by signal strength.
        /// Advertised entries carry IsAdvertising true; appended paired entries come straight from
        /// the paired snapshot.
        /// </summary>
        public async Task<List<DeviceInfo>> GetAvailableDevices(bool showPairedDevices)
        {
            await ShowPairedDevices(showPairedDevices);

            List<DeviceInfo> list = new List<DeviceInfo>();

            DeviceInfo deviceInfo;

                /* Always use scan data as full pairing domain may contain old and not connected devices */
                foreach (AdvertisementDevice adv in listAdvertisementDevice.ToList())
                {
                    deviceInfo = GetDeviceInfo(adv);
                    list.Add(deviceInfo);
                }

                /* Append Paired Devices from Catalog */
                if (showPairedDevices == true)
                {
                    lock (pairedDevicesLock)
                    {
                        foreach (var pairedDeviceInfo in listPairedDevices)
                        {
                            // Matched by numeric address, so a paired device that is also
                            // advertising appears once, as its advertisement entry.
                            if (listAdvertisementDevice.ToList().FirstOrDefault(x => x.Address == pairedDeviceInfo.Address) == null)
                            {
                                list.Add(pairedDeviceInfo);
                            }
                        }
                    }
                }

            // SignalStrength is a string, so it is read as a number: strongest first, "-45"
            // before "-100", and an empty value first.
            list = list.ToList().OrderBy(x => int.TryParse(x.SignalStrength, out var rssi) ? -rssi : int.MinValue).ToList();

            return list;
        }

        /// <summary>
        /// Returns null when the device is not found or the lookup throws; the error is logged.
        /// </summary>
        public async Task<BluetoothLEDevice> GetBluetoothLEDeviceFromAddress(ulong address)
        {
            BluetoothLEDevice bluetoothLEDevice = null;
            try
            {
                Logger.Info(string.Format("GetDeviceFromAddress {0}", address));
                bluetoothLEDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(address);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetDeviceFromAddress {0}", ex));
            }

            return bluetoothLEDevice;
        }

        /// <summary>
        /// Searches only the connected list; a device matches when its system name equals the
        /// uppercase hex address, such as "1A2B3C4D5E6F" for 0x1A2B3C4D5E6F, or when its stored
        /// address is equal. Entries without device information are skipped.
        /// </summary>
        public Device GetDeviceFromAddress(ulong deviceAddress)
        {
                var device = listConnectedDevices.FirstOrDefault(x => (x.deviceInformation != null)
                && ((x.deviceInformation.Name == deviceAddress.ToString("X")) || (x.DeviceAddress == deviceAddress)));

                return device;
        }

        /// <summary>
        /// Returns an empty string when the device cannot be found; the system device object is
        /// disposed once its Id has been read.
        /// </summary>
        public async Task<string> GetIdFromAddress(ulong address)
        {
            string deviceId = "";
            try
            {
                BluetoothLEDevice bluetoothLEDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(address);
                if (bluetoothLEDevice != null)
                {
                    deviceId = bluetoothLEDevice.DeviceId;
                    bluetoothLEDevice.Dispose();
                    bluetoothLEDevice = null;
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return deviceId;
        }

        /// <summary>
        /// Takes the system record directly when it exists; failOnSkipScan set to true turns off
        /// the scan fallback, so an unknown device fails at once.
        /// </summary>
        public async Task<bool> ConnectToDevice(ulong deviceAddress, int maxWaitTimeSeconds, bool reconnect, CancellationToken cancellationToken, bool failOnSkipScan = false)
        {
            return await InitializeServiceAsync(deviceAddress, maxWaitTimeSeconds, cancellationToken, skipScan: true, reconnect: reconnect, failOnSkipScan: failOnSkipScan);
        }

        /// <summary>
        /// Checks only the connecting list, matching by hex name or by numeric address, as
        /// DisconnectDevice does.
        /// </summary>
        public bool IsDeviceConnecting(ulong deviceAddress)
        {
            bool isConnecting = false;
            try
            {
                    Device device = listConnectingDevices.FirstOrDefault(x => (x.DeviceName == deviceAddress.ToString("X")) || (x.DeviceAddress == deviceAddress));
                    if (device != null)
                    {
                        isConnecting = true;
                    }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return isConnecting;
        }

        /// <summary>
        /// Asks the system for the live connection status instead of consulting this class's lists,
        /// and disposes the device object after reading it.
        /// </summary>
        public async Task<bool> IsDeviceConnected(ulong deviceAddress)
        {
            bool isConnected = false;
            try
            {
                BluetoothLEDevice bluetoothLeDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(deviceAddress);
                if (bluetoothLeDevice != null)
                {
                    if (bluetoothLeDevice.ConnectionStatus == BluetoothConnectionStatus.Connected)
                    {
                        isConnected = true;
                    }
                    bluetoothLeDevice.Dispose();
                    bluetoothLeDevice = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return isConnected;
        }

        /// <summary>
        /// Builds the info from a live system device, with its numeric address, then disposes that
        /// device; null when it cannot be found.
        /// </summary>
        public async Task<DeviceInfo> GetConnectedDeviceInfo(ulong bluetoothAddress)
        {
            DeviceInfo deviceInfo = null;

            try
            {
                BluetoothLEDevice bluetoothLEDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(bluetoothAddress);

                if (bluetoothLEDevice != null)
                {
                    deviceInfo = GetDeviceInfo(bluetoothLEDevice);

                    bluetoothLEDevice.Dispose();
                    bluetoothLEDevice = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return deviceInfo;
        }

        /// <summary>
        /// Looks in the connected list first and then in the connecting list, disconnects the first
        /// match and removes it from its list; when neither holds the device, this is only logged.
        /// InitializeServiceAsync uses this to drop an old connected entry before reconnecting.
        /// </summary>
        public void DisconnectDevice(ulong deviceAddress)
        {
            bool isDisconnected = false;

            Logger.Info(string.Format("DisconnectDevice {0} {1}", deviceAddress, deviceAddress.ToString("X")));

                var device = GetDeviceFromAddress(deviceAddress);

                if (device != null)
                {
                    device.Disconnect();
                    listConnectedDevices.Remove(device);
                    isDisconnected = true;
                }
                else
                {
                    device = listConnectingDevices.Where(x => (x.DeviceName == deviceAddress.ToString("X")) || (x.DeviceAddress == deviceAddress)).FirstOrDefault();

                    if (device != null)
                    {
                        device.Disconnect();
                        listConnectingDevices.Remove(device);
                        isDisconnected = true;
                    }
                }

            if (isDisconnected == false)
            {
                Logger.Info("Device " + deviceAddress.ToString("X") + " already disconnected");
            }
        }


        /// <summary>
        /// Unpairs only a device the system reports as paired. Unpaired or AlreadyUnpaired returns
        /// true and removes the address from the paired snapshot; any other status returns whether
        /// the device can now be paired. An unknown or unpaired device returns false.
        /// </summary>
        public async Task<bool> UnpairDevice(ulong deviceAddress)
        {
            bool isUnpaired = false;

            var bluetoothLEDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(deviceAddress);
            if (bluetoothLEDevice != null)
            {
                DeviceInformation deviceInformation = bluetoothLEDevice.DeviceInformation;
                if ((deviceInformation != null) && (deviceInformation.Pairing != null) && deviceInformation.Pairing.IsPaired)
                {
                    var result = await deviceInformation.Pairing.UnpairAsync();

                    Logger.Debug(string.Format("UnpairDevice {0}", result.Status));

                    if ((result != null)
                        &&
                        (result.Status == DeviceUnpairingResultStatus.Unpaired
                            || result.Status == DeviceUnpairingResultStatus.AlreadyUnpaired)
                        )
                    {
                        isUnpaired = true;

                        DeviceInfo deviceInfo = listPairedDevices.FirstOrDefault(x => x.Address == bluetoothLEDevice.BluetoothAddress);
                        if (deviceInfo != null)
                        {
                            listPairedDevices.Remove(deviceInfo);
                        }
                    }
                    else
                    {
                        isUnpaired = deviceInformation.Pairing.CanPair;
                    }
                }

                //This does not delete device as we discover then again - add flagged
                bluetoothLEDevice.Dispose();
                bluetoothLEDevice = null;
                deviceInformation = null;
            }

            return isUnpaired;
        }

        #endregion

        #region "Data"

        /// <summary>
        /// Sets a static member of DataTransmission, so the delay applies to every device rather
        /// than one.
        /// </summary>
        public void SetDelay(int txDelayMS)
        {
            DataTransmission.SendDelay = txDelayMS;
        }

        /// <summary>
        /// Sends only to a connected device; an unknown address is logged and nothing is sent.
        /// </summary>
        public async Task SendCommand(ulong deviceAddress, GattServiceEndpointType gattServiceEndpointType, byte[] buffer)
        {
            Device device = GetDeviceFromAddress(deviceAddress);
            if (device != null)
            {
                await device.SendCommand(buffer, gattServiceEndpointType);
            }
            else
            {
                Logger.Error(String.Format("Device {0} not found", deviceAddress));
            }
        }

        /// <summary>
        /// Raises a DataReceived notification carrying the buffer as if the device had sent it;
        /// nothing goes over the radio, and nothing happens when the device is not connected.
        /// </summary>
        public void SendMockCommand(ulong deviceAddress, byte[] buffer)
        {
            Device device = GetDeviceFromAddress(deviceAddress);
            if (device != null)
            {
                OnDeviceNotification(new Core.Models.NotificationArgs { NotificationType = NotificationType.DataReceived, DeviceAddress = device.DeviceAddress, Data = buffer });
            }
        }

        /// <summary>
        /// Same lookup as SendCommand; a status write reaches only a connected device.
        /// </summary>
        public async Task SendStatus(ulong deviceAddress, byte[] buffer)
        {
            Device device = GetDeviceFromAddress(deviceAddress);
            if (device != null)
            {
                await device.SendStatus(buffer);
            }
            else
            {
                Logger.Error(String.Format("Device {0} not found", deviceAddress));
            }
        }


        /// <summary>
        /// Each Device created in InitializeServiceAsync forwards its notifications to
        /// OnDeviceNotification, so subscribers get notifications from all connected devices on
        /// this one event.
        /// </summary>
        public delegate void DeviceNotificationHandler(Core.Models.NotificationArgs e);
        public event DeviceNotificationHandler DeviceNotification;
        private void OnDeviceNotification(Core.Models.NotificationArgs e)
        {
            DeviceNotification?.Invoke(e);
        }

        /// <summary>
        /// Finds the system device, scanning for it if needed, and then connects it through a new
        /// Device object. A zero or negative wait means 30 seconds; 30 / 0.5 gives 60 passes of 500
        /// ms, and 10 seconds gives 20. Each pass also awaits GetAvailableDevices, so the real wait
        /// can be longer. Returns true only when the Device reports a successful connect.
        /// </summary>
        private async Task<bool> InitializeServiceAsync(ulong bluetoothAddress, int maxWaitTimeSeconds, CancellationToken cancellationToken, bool skipScan = false, bool reconnect = false, bool failOnSkipScan = false)
        {
            bool isConnected = false;

            ulong deviceAddress = bluetoothAddress;

            BluetoothLEDevice bluetoothLEDevice = null;
            DeviceInformation deviceInformation = null;

            const int devWaitTime = 30;

            if (maxWaitTimeSeconds <= 0)
            {
                maxWaitTimeSeconds = devWaitTime;
            }

            int waitTryCount = 0;
            int waitDelayMs = 500;
            double maxtries = maxWaitTimeSeconds / (waitDelayMs / 1000.0);

            // Address 0 skips the lookup, which leads to the scan, or to failure when the scan is
            // disabled.
            if (deviceAddress > 0)
            {
                bluetoothLEDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(deviceAddress);
            }

            if (bluetoothLEDevice != null)
            {
                // The system record is used directly only with skipScan; without it
                // deviceInformation stays null and the scan loop below always runs.
                if (skipScan == true)
                {
                    deviceInformation = bluetoothLEDevice.DeviceInformation;
                }
            }

            // skipScan together with failOnSkipScan turns off the scan, so an unknown device goes
            // straight to the failure branch.
            if ((deviceInformation == null) && !(skipScan && failOnSkipScan))
            {
                // Started without clearing, so a device already in the advertisement list can
                // match on the first pass.
                await StartScanning();

                while (deviceInformation == null && (waitTryCount < maxtries) && cancellationToken.IsCancellationRequested == false)
                {
                    waitTryCount++;

                    var deviceInformationCollection = await GetAvailableDevices(false);
                    if (deviceInformationCollection != null)
                    {
                        // Matches an available-device entry by a name equal to the uppercase hex
                        // address or by numeric address, then fetches a fresh system device and
                        // disposes the earlier one.
                        if (deviceInformationCollection.FirstOrDefault(x => (x.Name == deviceAddress.ToString("X")) || (x.Address == deviceAddress)) != null)
                        {

                            bluetoothLEDevice?.Dispose();
                            bluetoothLEDevice = await GetBluetoothLEDeviceFromAddress(deviceAddress);

                            if (bluetoothLEDevice != null)
                            {
                                deviceInformation = bluetoothLEDevice.DeviceInformation;
                            }
                        }
                    }

                    Logger.Info("Waiting for device");
                    await Task.Delay(waitDelayMs);
                }

                // Scanning is stopped after the loop whether or not it was running before this
                // call.
                StopScanning();
            }

            if (deviceInformation != null)
            {
                // A connect already in progress for this address wins: the new attempt only
                // disposes its system device and returns false.
                Device device = listConnectingDevices.FirstOrDefault(x => x.DeviceAddress == deviceAddress);
           
                if (device == null)
                {
                    device = listConnectedDevices.FirstOrDefault(x => x.DeviceAddress == deviceAddress);

                    if (device != null)
                    {
                        // A previous connected entry for the address is disconnected and removed
                        // before the new Device is created.
                        DisconnectDevice(device.DeviceAddress);
                    }

                    device = new Device(Logger, serviceConfig);
                    device.bluetoothLEDevice = bluetoothLEDevice;
                    device.deviceInformation = deviceInformation;
                    device.DeviceNotification += OnDeviceNotification;

                    listConnectingDevices.Add(device);
                    // The Device gets skipScan true because the device lookup has already been
                    // done here.
                    isConnected = await device.InitializeServiceAsync(skipScan: true, reconnect: reconnect);

                    if (isConnected == true)
                    {
                        listConnectedDevices.Add(device);
                    }
                    else
                    {
                        // On failure the system device is disposed; on success the Device keeps
                        // it.
                        bluetoothLEDevice.Dispose();
                    }

                    // Only a successful device stays referenced, through the connected list; a
                    // failed one is dropped here with its device object released.
                    listConnectingDevices.Remove(device);
                    device = null;
                }
                else
                {
                    Logger.Info("Skipping as already connecting");
                    bluetoothLEDevice.Dispose();
                }
            }
            else
            {
                Logger.Error("Failed to connect to device");
                bluetoothLEDevice?.Dispose();
            }

            return isConnected;
        }

        #endregion

        #region "DeviceAssociationInfo"

        /// <summary>
        /// Finds every system record of the service named by GattGUID.GarranorCommsService,
        /// converts each through GetDeviceInfo, and, for those that convert, opens the service only
        /// to log each characteristic's UUID and properties. Records that fail to convert are
        /// skipped.
        /// </summary>
        public async Task<List<DeviceInfo>> GetDevicesForServiceUUID()
        {
            var list = new List<DeviceInfo>();

            var devices = await DeviceInformation.FindAllAsync(GattDeviceService.GetDeviceSelectorFromUuid(GattGUID.GarranorCommsService), GetPropertiesToRetrieve);

            foreach (DeviceInformation deviceInformation in devices)
            {
                var deviceInfo = GetDeviceInfo(deviceInformation);
                if (deviceInfo != null)
                {
                    list.Add(deviceInfo);

                    // Opened only to log the characteristics; the service object is not kept and
                    // is disposed at the end of the pass.
                    using var gatt = await GattDeviceService.FromIdAsync(deviceInformation.Id);
                    if (gatt != null)
                    {
                        var characteristicsResult = await gatt.GetCharacteristicsAsync();
                        foreach (var characteristic in characteristicsResult.Characteristics)
                        {
                            Logger.Debug(String.Format("Characteristic {0} properties: {1}", Convert.ToString(characteristic.Uuid), characteristic.CharacteristicProperties));
                        }
                    }
                }
            }

            return list;

        }
        #endregion

    }
}
