using System.ServiceProcess;
using SerenityCompanion.Models.Consts;

namespace SerenityCompanion.AgentService
{
    /// <summary>
    /// Starts and stops the companion Windows service. A service that cannot be controlled (not
    /// installed, not allowed, or no service control manager) is left as it is.
    /// </summary>
    public static class AgentServiceClient
    {
        public static Task StartAsync()
        {
            return Task.Run(() => Control(x => x.Start(), ServiceControllerStatus.Running));
        }

        public static Task StopAsync()
        {
            return Task.Run(() => Control(x => x.Stop(), ServiceControllerStatus.Stopped));
        }

        private static void Control(Action<ServiceController> action, ServiceControllerStatus status)
        {
            try
            {
                using var serviceController = new ServiceController(Endpoints.SerenityCompanionServiceName);
                if (serviceController.Status != status)
                {
                    action(serviceController);
                    serviceController.WaitForStatus(status, TimeSpan.FromSeconds(30));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
