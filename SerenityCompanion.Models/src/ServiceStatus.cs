namespace SerenityCompanion.Models
{
    /// <summary>
    /// The companion Windows service's state as the tray app shows it.
    /// </summary>
    public class ServiceStatus
    {
        public string ServiceName { get; set; }
        public bool ServiceCanBeStopped { get; set; }
        public bool ServiceCanBeStarted { get; set; }
        public string ServiceStatusDescription { get; set; }
    }
}
