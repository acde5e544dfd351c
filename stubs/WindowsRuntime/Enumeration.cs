// Stand-in for Windows.Devices.Enumeration: device information, pairing and the paired-device
// watcher, over the stand-in card, the one device this machine knows.
using Windows.Foundation;
using WindowsRuntime.StandIn;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        Unknown = 0,
        AssociationEndpointContainer = 6
    }

    public enum DeviceWatcherStatus
    {
        Created = 0,
        Started = 1,
        EnumerationCompleted = 2,
        Stopping = 3,
        Stopped = 4,
        Aborted = 5
    }

    public enum DeviceAccessStatus
    {
        Unspecified = 0,
        Allowed = 1
    }

    public enum DevicePairingProtectionLevel
    {
        Default = 0,
        None = 1,
        Encryption = 2
    }

    public enum DeviceUnpairingResultStatus
    {
        Unpaired = 0,
        AlreadyUnpaired = 1,
        Failed = 3
    }

    public class DeviceUnpairingResult
    {
        public DeviceUnpairingResultStatus Status { get; internal set; }
    }

    public class DeviceInformationPairing
    {
        private readonly StandInCard card;

        internal DeviceInformationPairing(StandInCard card)
        {
            this.card = card;
        }

        public bool IsPaired => card.IsPaired;

        public bool CanPair => !card.IsPaired;

        /// <summary>
        /// Always Encryption, not the level the device was actually paired with.
        /// </summary>
        public DevicePairingProtectionLevel ProtectionLevel => DevicePairingProtectionLevel.Encryption;

        public IAsyncOperation<DeviceUnpairingResult> UnpairAsync()
        {
            var status = card.IsPaired ? DeviceUnpairingResultStatus.Unpaired : DeviceUnpairingResultStatus.AlreadyUnpaired;
            card.IsPaired = false;
            return AsyncOperation<DeviceUnpairingResult>.From(new DeviceUnpairingResult { Status = status });
        }
    }

    public class DeviceInformation
    {
        public string Id { get; internal set; }

        public string Name { get; internal set; }

        public IReadOnlyDictionary<string, object> Properties { get; internal set; }

        public DeviceInformationPairing Pairing { get; internal set; }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            // The filter, properties and kind are ignored, unlike Windows, which applies them;
            // this watcher always reports only the card.
            return new DeviceWatcher();
        }

        /// <summary>
        /// Paired-device and service selectors find the card while it is paired.
        /// </summary>
        public static IAsyncOperation<DeviceInformationCollection> FindAllAsync(string aqsFilter, IEnumerable<string> additionalProperties)
        {
            // Windows matches devices against aqsFilter; here it is ignored.
            var card = StandInCard.Current;
            var found = card.IsPaired ? new List<DeviceInformation> { card.GetDeviceInformation() } : new List<DeviceInformation>();
            return AsyncOperation<DeviceInformationCollection>.From(new DeviceInformationCollection(found));
        }

        public static IAsyncOperation<DeviceInformation> CreateFromIdAsync(string deviceId)
        {
            var card = StandInCard.Current;
            return AsyncOperation<DeviceInformation>.From(deviceId == card.DeviceId ? card.GetDeviceInformation() : null);
        }
    }

    public class DeviceInformationCollection : List<DeviceInformation>
    {
        internal DeviceInformationCollection(IEnumerable<DeviceInformation> items) : base(items)
        {
        }
    }

    public class DeviceInformationUpdate
    {
        public string Id { get; internal set; }

        public IReadOnlyDictionary<string, object> Properties { get; internal set; }
    }

    /// <summary>
    /// Reports the paired card as added once started, then that enumeration is complete.
    /// </summary>
    public class DeviceWatcher
    {
        public DeviceWatcherStatus Status { get; private set; } = DeviceWatcherStatus.Created;

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        /// <summary>
        /// Updated and Removed are never raised here, so pairing changes after enumeration go
        /// unreported, unlike Windows.
        /// </summary>
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public void Start()
        {
            Status = DeviceWatcherStatus.Started;
            Task.Run(() =>
            {
                var card = StandInCard.Current;
                if (card.IsPaired)
                {
                    Added?.Invoke(this, card.GetDeviceInformation());
                }

                Status = DeviceWatcherStatus.EnumerationCompleted;
                EnumerationCompleted?.Invoke(this, null);
            });
        }

        public void Stop()
        {
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }
    }
}
