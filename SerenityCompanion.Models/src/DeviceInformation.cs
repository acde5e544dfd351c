namespace SerenityCompanion.Models
{
    /// <summary>
    /// The selected card as the tray app shows it, with what its state lets the user do.
    /// </summary>
    public class DeviceInformation
    {
        public string DeviceName { get; set; }
        public bool CanActivateGarraNor { get; set; }
        public bool CanSendCommandGarraNor { get; set; }
    }
}
