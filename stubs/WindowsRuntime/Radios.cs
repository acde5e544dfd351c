// Stand-in for Windows.Devices.Radios: the one Bluetooth radio of the machine, on at start.
using Windows.Foundation;

namespace Windows.Devices.Radios
{
    public enum RadioAccessStatus
    {
        Unspecified = 0,
        Allowed = 1,
        DeniedByUser = 2,
        DeniedBySystem = 3
    }

    public enum RadioState
    {
        Unknown = 0,
        On = 1,
        Off = 2,
        Disabled = 3
    }

    public class Radio
    {
        internal static readonly Radio Bluetooth = new Radio();

        public string Name => "Bluetooth";

        public RadioState State { get; private set; } = RadioState.On;

        public event TypedEventHandler<Radio, object> StateChanged;

        /// <summary>
        /// Access is always Allowed here, while Windows can deny it when the user or the system
        /// blocks the radio.
        /// </summary>
        public static IAsyncOperation<RadioAccessStatus> RequestAccessAsync()
        {
            return AsyncOperation<RadioAccessStatus>.From(RadioAccessStatus.Allowed);
        }

        public IAsyncOperation<RadioAccessStatus> SetStateAsync(RadioState value)
        {
            if (State != value)
            {
                State = value;
                StateChanged?.Invoke(this, null);
            }

            return AsyncOperation<RadioAccessStatus>.From(RadioAccessStatus.Allowed);
        }
    }
}
