using System.ServiceProcess;

namespace SerenityCompanion.AgentService
{
    /// <summary>
    /// Reads the state of a Windows service. A service that cannot be read (not installed, or no
    /// service control manager on this system) reads as stopped.
    /// </summary>
    public static class ServiceHelper
    {
        public static ServiceControllerStatus GetServiceControllerStatus(string serviceName)
        {
            try
            {
                using var serviceController = new ServiceController(serviceName);
                return serviceController.Status;
            }
            catch (Exception)
            {
                return ServiceControllerStatus.Stopped;
            }
        }

        public static string GetServiceStatusDescription(ServiceControllerStatus status)
        {
            return status switch
            {
                ServiceControllerStatus.Running => "Running",
                ServiceControllerStatus.Stopped => "Stopped",
                ServiceControllerStatus.StartPending => "Starting",
                ServiceControllerStatus.StopPending => "Stopping",
                ServiceControllerStatus.Paused => "Paused",
                ServiceControllerStatus.PausePending => "Pausing",
                ServiceControllerStatus.ContinuePending => "Resuming",
                _ => "Unknown"
            };
        }
    }
}
