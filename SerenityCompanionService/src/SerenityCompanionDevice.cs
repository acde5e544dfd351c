/*
 * Holds the selected device's address and name and three timers that turn silence into events. The
 * 5 s one-shot transaction timer raises DeviceDisconnect. The 2 s one-shot discovery timer raises
 * RetryDiscovery up to four times, then DeviceDisconnect. The 7.5 s repeating activity timer stops
 * itself once the last activity is over 30 s old. The constructor starts no timer, so callers
 * start them and set the matching Started and lastActivityDate fields. Elapsed handlers run on
 * thread-pool threads, so subscribers are called off the caller's thread.
 */
using System;
using System.Timers;
using DorlaDex.Common.Utilities;

namespace SerenityCompanionService
{
    public class SerenityCompanionDevice
    {
        private ILogger Logger;
        public delegate void DeviceDisconnectHandler(ulong deviceAddress);
        public delegate void RetryDiscoveryHandler(ulong deviceAddress);

        public ulong SelectedDeviceAddress { get; set; }
        public string SelectedDeviceName { get; set; }
        public Timer getTransactionStateTimer;
        /// <summary>
        /// Read only to log how long the transaction timer ran: set just before Start() it logs
        /// about 5000ms, but if never set it stays DateTime.MinValue and the logged time is huge.
        /// </summary>
        public DateTime getTransactionStateTimerStarted;
        public int getDiscoveryRetryCount;
        public Timer getDiscoveryEndpointTimer;
        public DateTime getDiscoveryEndpointTimerStarted;
        public Timer activityCheckTimer;
        public DateTime lastActivityDate;

        public event DeviceDisconnectHandler DeviceDisconnect;
        public event RetryDiscoveryHandler RetryDiscovery;

        public SerenityCompanionDevice(ILogger logger)
        {
            Logger = logger;

            getTransactionStateTimer = new Timer(5000);
            getTransactionStateTimer.AutoReset = false;
            getTransactionStateTimer.Elapsed += GetTransactionStateTimer_Elapsed;

            getDiscoveryEndpointTimer = new Timer(2000);
            getDiscoveryEndpointTimer.AutoReset = false;
            getDiscoveryEndpointTimer.Elapsed += GetDiscoveryEndpointTimer_Elapsed;

            activityCheckTimer = new Timer(7500);
            activityCheckTimer.AutoReset = true;
            activityCheckTimer.Elapsed += ActivityCheckTimer_Elapsed;
        }

        private async void GetTransactionStateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var elapsedTime = (DateTime.Now - getTransactionStateTimerStarted).TotalMilliseconds;
            Logger.Info(string.Format("GetTransactionStateTimer_Elapsed: {0}ms", elapsedTime));

            DeviceDisconnect?.Invoke(this.SelectedDeviceAddress);
        }

        private async void GetDiscoveryEndpointTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var elapsedTime = (DateTime.Now - getDiscoveryEndpointTimerStarted).TotalMilliseconds;
            Logger.Info(string.Format("GetDiscoveryEndpointTimer_Elapsed: {0}ms", elapsedTime));

            // Counts discovery timeouts: calls one to four raise RetryDiscovery; the fifth raises
            // DeviceDisconnect. The count is not reset here. Setting the interval of a one-shot
            // timer that has fired starts it again, so the interval is set while it is enabled and
            // the timer is stopped after.
            this.getDiscoveryRetryCount++;
            if (this.getDiscoveryRetryCount > 4)
            {
                getDiscoveryEndpointTimer.Start();
                getDiscoveryEndpointTimer.Interval = 7500;
                getDiscoveryEndpointTimer.Stop();
                DeviceDisconnect?.Invoke(this.SelectedDeviceAddress);
            }
            else
            {
                RetryDiscovery?.Invoke(this.SelectedDeviceAddress);
            }
        }

        private void ActivityCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var now = DateTime.Now;

            // With ticks every 7.5 s, the timer stops at the first tick after activity turns 30 s
            // old, so between 30 and 37.5 s after it. It raises no event and stays stopped until
            // started again. An unset lastActivityDate stops it at the first tick.
            if ((now - lastActivityDate).TotalSeconds > 30.0)
            {
                activityCheckTimer.Stop();
            }
        }
    }
}
