// Stand-in for Windows.Devices.Bluetooth.GenericAttributeProfile: the stand-in card's one GATT
// service with its four characteristics. Writes go to the card; the card's answers come back as
// ValueChanged notifications.
using Windows.Foundation;
using Windows.Storage.Streams;
using WindowsRuntime.StandIn;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success = 0,
        Unreachable = 1,
        ProtocolError = 2,
        AccessDenied = 3
    }

    public enum GattWriteOption
    {
        WriteWithResponse = 0,
        WriteWithoutResponse = 1
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None = 0,
        Notify = 1,
        Indicate = 2
    }

    public enum GattProtectionLevel
    {
        Plain = 0,
        AuthenticationRequired = 1
    }

    [Flags]
    public enum GattCharacteristicProperties : uint
    {
        None = 0,
        Read = 2,
        WriteWithoutResponse = 4,
        Write = 8,
        Notify = 16
    }

    public enum GattSharingMode
    {
        Unspecified = 0,
        Exclusive = 1,
        SharedReadOnly = 2,
        SharedReadAndWrite = 3
    }

    public enum GattSessionStatus
    {
        Closed = 0,
        Active = 1
    }

    public enum GattOpenStatus
    {
        Unspecified = 0,
        Success = 1
    }

    public static class GattDescriptorUuids
    {
        public static Guid ClientCharacteristicConfiguration { get; } = new Guid("00002902-0000-1000-8000-00805f9b34fb");
    }

    public class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(IReadOnlyList<GattDeviceService> services)
        {
            Services = services;
        }

        /// <summary>
        /// Always Success with no protocol error, unlike Windows, which reports failed discovery.
        /// </summary>
        public GattCommunicationStatus Status => GattCommunicationStatus.Success;

        public IReadOnlyList<GattDeviceService> Services { get; }

        public byte? ProtocolError => null;
    }

    public class GattCharacteristicsResult
    {
        public GattCommunicationStatus Status => GattCommunicationStatus.Success;

        public IReadOnlyList<GattCharacteristic> Characteristics { get; internal set; }
    }

    public class GattDescriptorsResult
    {
        public GattCommunicationStatus Status => GattCommunicationStatus.Success;

        public IReadOnlyList<GattDescriptor> Descriptors { get; internal set; }
    }

    public class GattReadResult
    {
        public GattCommunicationStatus Status { get; internal set; }

        public IBuffer Value { get; internal set; }
    }

    public class GattValueChangedEventArgs
    {
        public IBuffer CharacteristicValue { get; internal set; }
    }

    public class GattSessionStatusChangedEventArgs
    {
        public GattSessionStatus Status { get; internal set; }
    }

    public class GattSession : IDisposable
    {
        internal GattSession(StandInCard card)
        {
            DeviceId = new BluetoothDeviceId { Id = card.DeviceId };
        }

        public BluetoothDeviceId DeviceId { get; }

        public bool CanMaintainConnection => true;

        public bool MaintainConnection { get; set; }

        /// <summary>
        /// 23 bytes, the smallest LE packet: 20 bytes of data a write.
        /// </summary>
        public ushort MaxPduSize => 23;

        /// <summary>
        /// Never raised here, so a dropped session is not reported; Windows raises it when the
        /// session closes.
        /// </summary>
        public event TypedEventHandler<GattSession, GattSessionStatusChangedEventArgs> SessionStatusChanged;

        public void Dispose()
        {
        }
    }

    public class GattDeviceService : IDisposable
    {
        private readonly StandInCard card;
        private readonly List<GattCharacteristic> characteristics;

        internal GattDeviceService(StandInCard card)
        {
            this.card = card;
            Session = new GattSession(card);
            characteristics = card.OpenCharacteristics();
        }

        public Guid Uuid => StandInCard.ServiceUuid;

        public GattSession Session { get; }

        public static string GetDeviceSelectorFromUuid(Guid serviceUuid)
        {
            return $"System.Devices.InterfaceClassGuid:=\"{{{serviceUuid}}}\"";
        }

        public static IAsyncOperation<GattDeviceService> FromIdAsync(string deviceId)
        {
            var card = StandInCard.Current;
            return AsyncOperation<GattDeviceService>.From(deviceId == card.DeviceId ? new GattDeviceService(card) : null);
        }

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync()
        {
            return AsyncOperation<GattCharacteristicsResult>.From(new GattCharacteristicsResult { Characteristics = characteristics });
        }

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync(BluetoothCacheMode cacheMode)
        {
            return GetCharacteristicsAsync();
        }

        public IAsyncOperation<GattOpenStatus> OpenAsync(GattSharingMode sharingMode)
        {
            // Always Success, and the sharing mode is ignored.
            return AsyncOperation<GattOpenStatus>.From(GattOpenStatus.Success);
        }

        public void Dispose()
        {
        }
    }

    public class GattDescriptor
    {
        public IAsyncOperation<GattReadResult> ReadValueAsync(BluetoothCacheMode cacheMode)
        {
            // Always reads notifications enabled, whatever was last written to the descriptor,
            // where Windows returns the stored value.
            return AsyncOperation<GattReadResult>.From(new GattReadResult { Status = GattCommunicationStatus.Success, Value = new Storage.Streams.Buffer(new byte[] { 1, 0 }) });
        }
    }

    public class GattCharacteristic
    {
        private readonly StandInCard card;

        internal GattCharacteristic(StandInCard card, Guid uuid, GattCharacteristicProperties properties)
        {
            this.card = card;
            Uuid = uuid;
            CharacteristicProperties = properties;
        }

        public Guid Uuid { get; }

        public GattCharacteristicProperties CharacteristicProperties { get; }

        public GattProtectionLevel ProtectionLevel { get; set; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        internal void Notify(byte[] value)
        {
            ValueChanged?.Invoke(this, new GattValueChangedEventArgs { CharacteristicValue = new Storage.Streams.Buffer(value) });
        }

        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            // Checks only the connection; the chosen value is not kept here, unlike Windows, which
            // stores it on the device.
            return AsyncOperation<GattCommunicationStatus>.From(card.IsConnected ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable);
        }

        public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value, GattWriteOption writeOption)
        {
            // Accepts only this library's own Buffer type, so any other IBuffer makes the cast
            // throw; Windows takes any IBuffer. The write option is ignored.
            var data = ((Storage.Streams.Buffer)value).Data;
            return AsyncOperation<GattCommunicationStatus>.From(card.Write(Uuid, data) ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable);
        }

        public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value)
        {
            return WriteValueAsync(value, GattWriteOption.WriteWithResponse);
        }

        public IAsyncOperation<GattReadResult> ReadValueAsync(BluetoothCacheMode cacheMode)
        {
            return AsyncOperation<GattReadResult>.From(new GattReadResult
            {
                Status = card.IsConnected ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable,
                Value = new Storage.Streams.Buffer(card.StatusRegister)
            });
        }

        public IAsyncOperation<GattDescriptorsResult> GetDescriptorsForUuidAsync(Guid descriptorUuid, BluetoothCacheMode cacheMode)
        {
            // The descriptor UUID and cache mode are ignored; one descriptor always comes back.
            return AsyncOperation<GattDescriptorsResult>.From(new GattDescriptorsResult { Descriptors = new List<GattDescriptor> { new GattDescriptor() } });
        }
    }
}
