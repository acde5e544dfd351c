// Stand-in for Windows.Devices.Bluetooth: the adapter of this machine and the LE device object of
// the stand-in card (StandInCard). Only the members the Bluetooth LE transport calls.
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;
using Windows.Foundation;
using WindowsRuntime.StandIn;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected = 0,
        Connected = 1
    }

    public enum BluetoothError
    {
        Success = 0,
        RadioNotAvailable = 1,
        OtherError = 4
    }

    public enum BluetoothCacheMode
    {
        Cached = 0,
        Uncached = 1
    }

    public class BluetoothAdapter
    {
        /// <summary>
        /// A fixed address; Windows reports the local adapter's own address.
        /// </summary>
        public ulong BluetoothAddress => 0x00155D000001;

        public bool IsLowEnergySupported => true;

        public static IAsyncOperation<BluetoothAdapter> GetDefaultAsync()
        {
            // Always yields an adapter; Windows gives null when the machine has none.
            return AsyncOperation<BluetoothAdapter>.From(new BluetoothAdapter());
        }

        public IAsyncOperation<Radio> GetRadioAsync()
        {
            return AsyncOperation<Radio>.From(Radio.Bluetooth);
        }
    }

    public class BluetoothDeviceId
    {
        public string Id { get; internal set; }
    }

    public class BluetoothSignalStrengthFilter
    {
        public TimeSpan? SamplingInterval { get; set; }
    }

    public class BluetoothLEPreferredConnectionParameters
    {
        public static BluetoothLEPreferredConnectionParameters ThroughputOptimized { get; } = new BluetoothLEPreferredConnectionParameters();
    }

    public class BluetoothLEPreferredConnectionParametersRequest : IDisposable
    {
        public int Status => 0;

        public void Dispose()
        {
        }
    }

    public class BluetoothLEConnectionParameters
    {
        public ushort ConnectionInterval { get; internal set; }
        public ushort ConnectionLatency { get; internal set; }
        public ushort LinkTimeout { get; internal set; }
    }

    /// <summary>
    /// A handle on the stand-in card; each call to FromBluetoothAddressAsync opens a new one. Its
    /// connection is up from the moment its GATT services are opened until it is disposed.
    /// </summary>
    public class BluetoothLEDevice : IDisposable
    {
        private readonly StandInCard card;
        private bool holdsConnection;

        private BluetoothLEDevice(StandInCard card)
        {
            this.card = card;
            card.ConnectionChanged += OnConnectionChanged;
        }

        public ulong BluetoothAddress => card.Address;

        public string DeviceId => card.DeviceId;

        public DeviceInformation DeviceInformation => card.GetDeviceInformation();

        public BluetoothConnectionStatus ConnectionStatus => card.IsConnected ? BluetoothConnectionStatus.Connected : BluetoothConnectionStatus.Disconnected;

        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

        public static IAsyncOperation<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            var card = StandInCard.Current;
            return AsyncOperation<BluetoothLEDevice>.From(card.Address == bluetoothAddress ? new BluetoothLEDevice(card) : null);
        }

        public static string GetDeviceSelectorFromPairingState(bool pairingState)
        {
            return $"System.Devices.Aep.IsPaired:={pairingState}";
        }

        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync(BluetoothCacheMode cacheMode)
        {
            holdsConnection = true;
            card.Connect();
            return AsyncOperation<GattDeviceServicesResult>.From(new GattDeviceServicesResult(new List<GattDeviceService> { new GattDeviceService(card) }));
        }

        public IAsyncOperation<DeviceAccessStatus> RequestAccessAsync()
        {
            return AsyncOperation<DeviceAccessStatus>.From(DeviceAccessStatus.Allowed);
        }

        /// <summary>
        /// The argument is ignored and nothing changes on the link.
        /// </summary>
        public BluetoothLEPreferredConnectionParametersRequest RequestPreferredConnectionParameters(BluetoothLEPreferredConnectionParameters preferredConnectionParameters)
        {
            return new BluetoothLEPreferredConnectionParametersRequest();
        }

        public BluetoothLEConnectionParameters GetConnectionParameters()
        {
            // Fixed numbers, not read from the link as Windows does: interval 24 while connected,
            // else 0, latency 0, timeout 400.
            return new BluetoothLEConnectionParameters { ConnectionInterval = (ushort)(card.IsConnected ? 24 : 0), LinkTimeout = 400 };
        }

        private void OnConnectionChanged()
        {
            ConnectionStatusChanged?.Invoke(this, null);
        }

        public void Dispose()
        {
            card.ConnectionChanged -= OnConnectionChanged;
            if (holdsConnection)
            {
                holdsConnection = false;
                card.Disconnect();
            }
        }
    }
}

namespace Windows.Devices.Bluetooth.Advertisement
{
    public enum BluetoothLEScanningMode
    {
        Passive = 0,
        Active = 1
    }

    public enum BluetoothLEAdvertisementWatcherStatus
    {
        Created = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3,
        Aborted = 4
    }

    public class BluetoothLEAdvertisement
    {
        public string LocalName { get; internal set; }
    }

    public class BluetoothLEAdvertisementReceivedEventArgs
    {
        public ulong BluetoothAddress { get; internal set; }
        public short RawSignalStrengthInDBm { get; internal set; }
        public BluetoothLEAdvertisement Advertisement { get; internal set; }
        public DateTimeOffset Timestamp { get; internal set; }
    }

    public class BluetoothLEAdvertisementWatcherStoppedEventArgs
    {
        public BluetoothError Error { get; internal set; }
    }

    /// <summary>
    /// While started, hears the stand-in card advertise once a second.
    /// </summary>
    public class BluetoothLEAdvertisementWatcher
    {
        private Timer timer;

        /// <summary>
        /// ScanningMode and SignalStrengthFilter are ignored here; Windows applies them to what the
        /// watcher reports.
        /// </summary>
        public BluetoothLEScanningMode ScanningMode { get; set; }

        public BluetoothSignalStrengthFilter SignalStrengthFilter { get; } = new BluetoothSignalStrengthFilter();

        public BluetoothLEAdvertisementWatcherStatus Status { get; private set; } = BluetoothLEAdvertisementWatcherStatus.Created;

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementWatcherStoppedEventArgs> Stopped;

        public void Start()
        {
            Status = BluetoothLEAdvertisementWatcherStatus.Started;
            timer ??= new Timer(_ => Advertise(), null, 0, 1000);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
            Status = BluetoothLEAdvertisementWatcherStatus.Stopped;
            Stopped?.Invoke(this, new BluetoothLEAdvertisementWatcherStoppedEventArgs { Error = BluetoothError.Success });
        }

        private void Advertise()
        {
            var card = StandInCard.Current;
            // With the radio off, this watcher stays Started and hears nothing; Windows stops it
            // with the RadioNotAvailable error.
            if (Status == BluetoothLEAdvertisementWatcherStatus.Started && Radio.Bluetooth.State == RadioState.On && card.IsAdvertising)
            {
                Received?.Invoke(this, new BluetoothLEAdvertisementReceivedEventArgs
                {
                    BluetoothAddress = card.Address,
                    RawSignalStrengthInDBm = card.SignalStrength,
                    Advertisement = new BluetoothLEAdvertisement { LocalName = card.Name },
                    Timestamp = DateTimeOffset.Now
                });
            }
        }
    }
}
