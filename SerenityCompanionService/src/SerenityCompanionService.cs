/*
 * Keeps one paired device connected through the injected transfer service, tells it whether the
 * service reached by the configured ping endpoint is online, and watches its replies to start and
 * keep a transaction-state poll going. The constructor starts a named-pipe gRPC server bound to a
 * TransportService that calls back into this object, and it begins watching network interfaces,
 * which sets off the first web-service probe. Init, the check-for-devices timer, DisconnectDevice
 * and the device events all lead back to ConnectToDevicesByServiceUUID, so a lost or failed
 * connection schedules a new pass. The device list, the WebServiceAvailable flag and the timers
 * are shared by event handlers, timer callbacks and the pipe service. Cleanup kills the pipe
 * server and then disconnects each tracked device.
 */
using System;
using System.Security.Cryptography;
using DorlaDex.Common.CoreData.Enum;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;
using TransferService.Core.Models;
using TransferService.Core.Interfaces;
using Microsoft.Extensions.Configuration;
using Unity;
using Unity.Microsoft.DependencyInjection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Timers;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting.WindowsServices;
using SerenityCompanionService.Services;
using SerenityCompanion.Models.Consts;
using DorlaDex.Common.Utilities;
using TransferService.Core.Enum;
using TransferService.Core.Extensions;
using GrpcDotNetNamedPipes;
using static SerenityCompanion.Models.Transport;
using System.Security.Principal;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;


using Models = SerenityCompanion.Models;
using Grpc.Core;

namespace SerenityCompanionService
{
    /// <summary>
    /// One instance owns all device state; SerenityCompanionDevices gets one entry per paired
    /// address the first time a connection pass sees it, and nothing in this class removes entries,
    /// so later lookups by address find the entry from any earlier pass.
    /// </summary>
    public class SerenityCompanionService : ISerenityCompanionService
    {
        /// <summary>
        /// Win32 call used by WindowsLogOff; SetLastError lets Marshal.GetLastWin32Error report the
        /// cause after a false return.
        /// </summary>
        [DllImportAttribute("user32.dll", SetLastError = true)]
        static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

        private DorlaDex.Common.Utilities.ILogger Logger;
        /// <summary>
        /// Requests currently waiting on a response; TestWebService adds and removes under a lock
        /// and reads the count only to log that another probe is still pending.
        /// </summary>
        readonly List<HttpWebRequest> listTestWebServiceRequest = new List<HttpWebRequest>();

        private TransferService.Core.Interfaces.ITransferService transferService;
        /// <summary>
        /// Looked up by address from packet, notification and retry handlers; an address missing
        /// here makes PacketNotification drop its packets and OnDeviceNotification ignore it.
        /// </summary>
        public  List<SerenityCompanionDevice> SerenityCompanionDevices = new List<SerenityCompanionDevice>();

        /// <summary>
        /// Set to the address and name of the device whose connection last succeeded.
        /// </summary>
        public ulong SelectedDeviceAddress { get; set; }
        public string SelectedDeviceName { get; set; }
        /// <summary>
        /// Ends the ScanForDevice loop when true and makes it return null; set back to false after
        /// each successful connection.
        /// </summary>
        private bool CancelReconnect { get; set; }
        /// <summary>
        /// Supplies ConfigReady, which TestWebService waits on, and PingEndpoint, the URL it
        /// probes.
        /// </summary>
        private ServiceConfig serviceConfig;

        /// <summary>
        /// One-shot 2 s timer; started only after a failed probe and calls TestWebService again
        /// when it fires.
        /// </summary>
        private Timer RetryTestWebServiceTimer;
        /// <summary>
        /// One-shot 500 ms timer that starts another connection pass; every pass stops it first and
        /// restarts it only when no pass could run.
        /// </summary>
        private Timer checkForDevicesTimer;
        private Timer updateProgressTimer;
        private DateTime updateProgressTimerStarted;
        private int updateProgressTries = 0;
        private readonly int maxUpdateProgressTries = 5;

        /// <summary>
        /// Client side of a second pipe, ClientPipeName, used by transportClient; the server below
        /// listens on ServicePipeName.
        /// </summary>
        private NamedPipeChannel namedPipeChannel;
        private NamedPipeServer server;

        private TransportClient transportClient;
        /// <summary>
        /// Result of the last probe; picks Online or Local for every discovery request, and a
        /// change in it sends a new request to every tracked device.
        /// </summary>
        private bool WebServiceAvailable = false;
        /// <summary>
        /// Keeps a second connection pass from running its loop while one is already awaiting
        /// connections.
        /// </summary>
        private bool AlreadyConnecting = false;
        /// <summary>
        /// Name_Id_Status strings from the previous interface check; empty until the first check,
        /// which makes that first check always probe the web service.
        /// </summary>
        List<string> listPreviousNetworkInterfaceStatus = new List<string>();

        /// <summary>
        /// Order matters: handlers are attached first, then the pipe server and client channel are
        /// created, then the timers, and the network watch comes last so its first check can start
        /// a probe that uses serviceConfig and the retry timer.
        /// </summary>
        public SerenityCompanionService(DorlaDex.Common.Utilities.ILogger logger, TransferService.Core.Interfaces.ITransferService transferService, ServiceConfig serviceConfig)
        {
            this.Logger = logger;

            this.transferService = transferService;
            // Packets and notifications can arrive before Init; they are ignored until their
            // address has an entry in SerenityCompanionDevices.
            this.transferService.PacketNotification += PacketNotification;
            this.transferService.DeviceNotification += OnDeviceNotification;
            this.serviceConfig = serviceConfig;

            StartNamedPipeServer();

            // Any user may connect and no impersonation is requested; the timeout comes from
            // NamedPipeProperties.
            namedPipeChannel = new NamedPipeChannel(".", NamedPipeProperties.ClientPipeName, new NamedPipeChannelOptions
            {
                CurrentUserOnly = false,
                ImpersonationLevel = TokenImpersonationLevel.None,
                ConnectionTimeout = NamedPipeProperties.ConnectionTimeout
            });

            transportClient = new TransportClient(namedPipeChannel);

            // AutoReset is false on all three timers, so each fires once per Start and never
            // overlaps itself; code that wants another tick must call Start again.
            RetryTestWebServiceTimer = new Timer(2000) { AutoReset = false };
            RetryTestWebServiceTimer.Elapsed += RetryTestWebServiceTimer_Elapsed;

            checkForDevicesTimer = new Timer(500) { AutoReset = false };
            checkForDevicesTimer.Elapsed += CheckForDevicesTimer_Elapsed;

            //progress timer ticks every  5s
            updateProgressTimer = new Timer(5000) { AutoReset = false };
            updateProgressTimer.Elapsed += UpdateProgressTimer_Elapsed;

            try
            {
                // Applies to every HttpWebRequest in the process, so the ping probe over HTTPS
                // negotiates TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Either network event reruns the interface comparison, which decides whether a
                // new probe is needed.
                NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
                NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
                // The snapshot list is still empty here, so this call always starts a web-service
                // probe.
                CheckNetworkInterfaceStatus();
            }
            catch (Exception ex)
            {
                // A failure here is only logged; the service then runs without network-change
                // probing.
                Logger.Info(ex);
            }
        }

        /// <summary>
        /// Being async void, Init returns at the first await, and the caller cannot wait for the
        /// first connection pass or see whether it threw.
        /// </summary>
        public async void Init()
        {
            this.Logger.Info("Init");
            await ConnectToDevicesByServiceUUID(false);
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, EventArgs e)
        {
            this.Logger.Info("NetworkChange_NetworkAvailabilityChanged");
            CheckNetworkInterfaceStatus();
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            this.Logger.Info("NetworkChange_NetworkAddressChanged");
            CheckNetworkInterfaceStatus();
        }

        /// <summary>
        /// Compares the current interfaces with the last snapshot and probes the web service when
        /// any earlier entry is gone. Example: a previous entry Wi-Fi_X_Up that is now Wi-Fi_X_Down
        /// is missing from the new list, so results holds one entry and a probe starts. An
        /// interface that only appears, with no earlier entry, does not by itself start a probe.
        /// </summary>
        private void CheckNetworkInterfaceStatus()
        {
            this.Logger.Debug("CheckNetworkInterface Begin");

            List<string> listNetworkInterfaceStatus = new List<string>();
            try
            {
                var networkInterface = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var item in networkInterface)
                {
                    // Name, Id and OperationalStatus joined by underscores, so a status change
                    // alone gives a different string.
                    listNetworkInterfaceStatus.Add(string.Format("{0}_{1}_{2}", item.Name, item.Id, item.OperationalStatus));
                }
            }
            catch (Exception ex)
            {
                // If enumeration fails the new list is partial or empty, so earlier entries count
                // as changed and a probe is started.
                Logger.Error(ex.Message);
            }

            // Entries in the previous snapshot that are not in the current one, compared as whole
            // strings.
            var results = listPreviousNetworkInterfaceStatus.Where(x => !listNetworkInterfaceStatus.Any(y => x == y)).ToList();
            if (listPreviousNetworkInterfaceStatus.Count == 0 || results.Count > 0)
            {
                TestWebService();
            }

            foreach (var result in results)
            {
                // Logs each entry that vanished or changed since the last check.
                Logger.Info(result ?? "");
            }

            // The new list replaces the snapshot for the next comparison.
            listPreviousNetworkInterfaceStatus = listNetworkInterfaceStatus;
            this.Logger.Debug("CheckNetworkInterface End");
        }

        /// <summary>
        /// Polls every 500 ms with no time limit until the configuration is ready, then probes the
        /// configured ping endpoint.
        /// </summary>
        private async void TestWebService()
        {
            while (!serviceConfig.ConfigReady)
            {
                await Task.Delay(500);
            }
            TestWebService(serviceConfig.PingEndpoint);
        }

        /// <summary>
        /// Sends one GET to requestUrl and counts only a 200 OK as available. When the result
        /// differs from WebServiceAvailable, every tracked device gets a new discovery request with
        /// the matching endpoint type. After a failure each round lasts at least 5 s and then the 2
        /// s retry timer runs, so with a probe that fails after 1 s the next probe starts about 7 s
        /// after the first. After a success no retry is scheduled; only a network change or a
        /// caller starts the next probe.
        /// </summary>
        private async void TestWebService(string requestUrl)
        {
            this.Logger.Info("TestWebService");
            var webServiceOk = false;
            var connectionTestStartTime = DateTime.Now;

            // Stays NotFound unless a response arrives, so an empty or invalid URL, a timeout or
            // an error counts as unavailable.
            var httpStatusCode = HttpStatusCode.NotFound;
            // With an empty URL no request is sent, the result is unavailable and the retry loop
            // still runs.
            if (!string.IsNullOrEmpty(requestUrl))
            {
                // Only logged; the new probe still goes ahead alongside the pending one.
                if (listTestWebServiceRequest.Count > 0)
                {
                    this.Logger.Info("TestWebService already in progress");
                }

                var tokenSource = new System.Threading.CancellationTokenSource();
                // After 15 s the token fires and the registration below aborts the request, which
                // makes GetResponseAsync throw a WebException.
                tokenSource.CancelAfter(15000);
                System.Threading.CancellationToken ct = tokenSource.Token;

                try
                {
                    // A URL that is not absolute sends no request and leaves the result
                    // unavailable.
                    bool valid = System.Uri.TryCreate(requestUrl, System.UriKind.Absolute, out Uri uri);
                    if (valid)
                    {
                        var testWebServiceRequest = (HttpWebRequest)WebRequest.Create(uri);
                        // Redirects are not followed, so a redirect status never reaches 200 and
                        // never counts as available.
                        testWebServiceRequest.AllowAutoRedirect = false;
                        testWebServiceRequest.KeepAlive = false;
                        // No caching, so each probe reaches the server instead of replaying a
                        // stored reply.
                        testWebServiceRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                        testWebServiceRequest.Method = "GET";

                        // Disposing the registration after the request ends means a later timeout
                        // no longer tries to abort it.
                        using (ct.Register(() => AbortWebServiceTest(testWebServiceRequest)))
                        {
                            try
                            {
                                // The request is tracked only while it is in flight. The finally
                                // block removes it whether the call succeeds, fails or is aborted.
                                // Tests can run at once on pool threads, so the list is locked.
                                lock (listTestWebServiceRequest) listTestWebServiceRequest.Add(testWebServiceRequest);
                                using HttpWebResponse httpWebResponse = await testWebServiceRequest.GetResponseAsync() as HttpWebResponse;
                                // HttpWebRequest raises error statuses as WebException, so in that
                                // case this line is skipped and the NotFound default stays.
                                httpStatusCode = httpWebResponse.StatusCode;
                            }
                            catch (WebException webException)
                            {
                                // The token tells a 15 s timeout apart from other failures; both
                                // only log and leave the result unavailable.
                                if (ct.IsCancellationRequested)
                                {
                                    Logger.Error("TestWebService Cancellation requested - " + webException.Message);
                                }
                                else
                                {
                                    Logger.Error("TestWebService WebException - " + webException.Message);
                                }
                            }
                            finally
                            {
                                lock (listTestWebServiceRequest) listTestWebServiceRequest.Remove(testWebServiceRequest);
                            }
                        }

                        Logger.Info($"TestWebService {requestUrl} response {httpStatusCode}");

                        webServiceOk = httpStatusCode == HttpStatusCode.OK;
                    }
                }
                catch (WebException webException)
                {
                    // Catches a WebException raised outside the inner request block, such as while
                    // creating the request.
                    Logger.Error($"TestWebService {requestUrl} Exception {webException}");
                }
            }

            // Example: the last probe failed and this one got 200, so false becomes true and each
            // device is told to use the Online endpoint type.
            if (webServiceOk != WebServiceAvailable)
            {
                // One packet is built and sent to each device in list order, each send awaited
                // before the next.
                var packet = transferService.GetPacket(DeviceEndpointType.Info, SerenityMessage.CreateGetDiscoveryEndpoint(webServiceOk ? (int)DiscoveryEndpointType.Online : (int)DiscoveryEndpointType.Local), true);
                foreach (SerenityCompanionDevice device in SerenityCompanionDevices)
                {
                    await transferService.SendCommand(device.SelectedDeviceAddress, packet, packet.ListFrames);
                }
            }
            // Set only after the broadcast, so a connection pass running during the sends still
            // sees the old value.
            this.WebServiceAvailable = webServiceOk;

            var minTestTime = 5000; //Minimum test period - at least 5s
            var webServiceTestTimeSpent = (int)(DateTime.Now - connectionTestStartTime).TotalMilliseconds; //Compare with test start time
            // Stopped before the wait so a retry scheduled by an earlier probe cannot fire while
            // this one is still waiting.
            RetryTestWebServiceTimer.Stop();

            Logger.Info($"this.WebServiceAvailable {WebServiceAvailable}");
            if (!WebServiceAvailable)
            {
                // Example: a failure after 1200 ms waits 3800 ms more, making the round 5000 ms; a
                // failure after 15 s waits nothing.
                if(webServiceTestTimeSpent < minTestTime)
                {
                    await Task.Delay(minTestTime - webServiceTestTimeSpent);
                }
            }

            if (!WebServiceAvailable)
            {
                // Fires once after 2 s and probes again; a successful probe never reaches this
                // line.
                RetryTestWebServiceTimer.Start();
            }
        }

        /// <summary>
        /// Runs from the cancellation callback when the 15 s limit passes; a request that already
        /// has a response is left alone, and any error while aborting is only logged.
        /// </summary>
        private void AbortWebServiceTest(HttpWebRequest testWebServiceRequest)
        {
            try
            {
                Logger.Info("Abort Web Service Test");
                if (testWebServiceRequest != null && testWebServiceRequest.HaveResponse == false)
                {
                    testWebServiceRequest.Abort();
                }
            }
            catch (Exception e)
            {
                Logger.Info("Error Aborting Web Service Request " + e.Message);
            }
        }

        /// <summary>
        /// Starts another probe; that probe again waits for ConfigReady first.
        /// </summary>
        private void RetryTestWebServiceTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            TestWebService();
        }

        /// <summary>
        /// Being async void, the timer thread does not wait for the pass; the pass itself stops
        /// this timer before anything else.
        /// </summary>
        private async void CheckForDevicesTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Logger.Info("CheckForDevices");
            await ConnectToDevicesByServiceUUID(false);
        }

        /// <summary>
        /// Binds the generated Transport service to a TransportService holding this instance, so
        /// pipe clients reach this service's public methods. A failure is only logged, leaving the
        /// server missing or not started.
        /// </summary>
        private void StartNamedPipeServer()
        {
            try
            {
                NamedPipeServerOptions options = new NamedPipeServerOptions();
                server = new NamedPipeServer(NamedPipeProperties.ServicePipeName, options);
                Models.Transport.BindService(server.ServiceBinder, new Services.TransportService(Logger, this));
                server.Start();
            }
            catch (Exception ex)
            {
                Logger.Error("StartNamedPipeServer Exception " + ex.Message);
            }
        }

        /// <summary>
        /// Kill stops the server; an exception is logged and not rethrown, so Cleanup still goes on
        /// to disconnect devices.
        /// </summary>
        private void StopNamedPipeServer()
        {
            try
            {
                if (server != null)
                    server.Kill();
            }
            catch (Exception ex)
            {
                Logger.Error("StopNamedPipeServer Exception " + ex.Message);
            }
        }

        private void UpdateProgressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
        }


        /// <summary>
        /// Scans and checks the available list about once per second, for at most 30 checks, until
        /// the address shows up. Example: found on the third check, scanCounter becomes 3 and the
        /// log says 3s. Returns null when the device is not found, when CancelReconnect is set, or
        /// when an exception is caught.
        /// </summary>
        private async Task<DeviceInfo> ScanForDevice(ulong deviceAddress)
        {
            DeviceInfo foundDeviceInfo = null;

            try
            {
                var scanCounter = 0;
                var maxScanCounter = 30; //30s

                await transferService.StartScanning(true);
                while (foundDeviceInfo == null && CancelReconnect == false)
                {
                    List<DeviceInfo> listAvailableDevicesInfo = transferService.GetAvailableDevices();
                    foundDeviceInfo = listAvailableDevicesInfo.FirstOrDefault(x => x.Address == deviceAddress);
                    if (foundDeviceInfo == null)
                    {
                        await Task.Delay(1000);
                    }

                    // Counted on every check, including the one that finds the device, so the log
                    // reports checks made rather than exact seconds.
                    scanCounter = scanCounter + 1;
                    if (scanCounter >= maxScanCounter)
                    {
                        break;
                    }
                }
                // Cancellation wins even when the device was found on the last check.
                if (CancelReconnect)
                {
                    foundDeviceInfo = null;
                }

                Logger.Info($"Scanned devices for {scanCounter}s");
                transferService.StopScanning();

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return foundDeviceInfo;
        }

        #region DEVICES COMMUNICATION METHODS
        public bool IsConnected(ulong deviceAddress)
        {
            return transferService.IsConnected(deviceAddress);
        }

        /// <summary>
        /// Runs one connection pass over the paired devices in the order returned, creating an
        /// entry for each new address. The loop stops at the first device that is already connected
        /// or connects now; devices that fail are disconnected, which schedules another pass about
        /// 2.5 s later. With no paired devices, or while another pass is running, it waits 5 s and
        /// restarts the 500 ms timer, so the next pass begins about 5.5 s later.
        /// </summary>
        public async Task ConnectToDevicesByServiceUUID(bool reconnect)
        {
            Logger.Info("ConnectToDevicesByServiceUUID");

            // Stopped first so the timer cannot start an overlapping pass while this one runs.
            checkForDevicesTimer.Stop();
            Logger.Info("CheckForDevices Stop");

            List<DeviceInfo> devices = await transferService.GetPairedDevices();
            ulong deviceAddress = 0;
            List<DeviceInfo> foundDeviceInfoList = new List<DeviceInfo>();

            if (devices.Count > 0 && !AlreadyConnecting)
            {
                AlreadyConnecting = true;

                foreach (var item in devices)
                {
                    deviceAddress = item.Address;

                    // An existing entry is reused so its event handlers are attached only once per
                    // address.
                    SerenityCompanionDevice serenityCompanionDevice = SerenityCompanionDevices.FirstOrDefault(x => x.SelectedDeviceAddress == deviceAddress);
                    if (serenityCompanionDevice == null)
                    {
                        serenityCompanionDevice = new SerenityCompanionDevice(Logger)
                        {
                            SelectedDeviceAddress = deviceAddress,
                            SelectedDeviceName = item.Name
                        };
                        // DeviceDisconnect leads to DisconnectDevice and RetryDiscovery resends
                        // the discovery request; both are raised by the device entry.
                        serenityCompanionDevice.DeviceDisconnect += DeviceDisconnectNotification;
                        serenityCompanionDevice.RetryDiscovery += RetryDiscoveryNotification;
                        SerenityCompanionDevices.Add(serenityCompanionDevice);
                    }

                    bool connected = IsConnected(deviceAddress);
                    // An already connected device ends the pass; paired devices after it in the
                    // list are not tried.
                    if (connected)
                    {
                        break;
                    }
                    else
                    {
                        // The timeout argument works out to 30 seconds as an int.
                        var initializedSuccessfully = await transferService.ConnectToDevice(deviceAddress, (int)TimeSpan.FromSeconds(30).TotalSeconds, reconnect);
                        if (initializedSuccessfully == true)
                        {
                            CancelReconnect = false;
                            SelectedDeviceAddress = deviceAddress;
                            SelectedDeviceName = item.Name;
                            // The retry count is reset and the discovery timer started before the
                            // request goes out; the start time feeds the round-trip time logged
                            // when the ack arrives.
                            serenityCompanionDevice.getDiscoveryRetryCount = 0;
                            serenityCompanionDevice.getDiscoveryEndpointTimer.Start();
                            serenityCompanionDevice.getDiscoveryEndpointTimerStarted = DateTime.Now;

                            // PacketNotification refreshes lastActivityDate on every packet from
                            // this address, which the activity check compares against.
                            serenityCompanionDevice.activityCheckTimer.Start();
                            serenityCompanionDevice.lastActivityDate = DateTime.Now;

                            // Online when the last probe succeeded, otherwise Local.
                            var discoverEndpointType = WebServiceAvailable ? DiscoveryEndpointType.Online : DiscoveryEndpointType.Local;
                            var packet = transferService.GetPacket(DeviceEndpointType.Info, SerenityMessage.CreateGetDiscoveryEndpoint((int)discoverEndpointType), true);

                            await transferService.SendCommand(deviceAddress, packet, packet.ListFrames);

                            break;
                        }
                        else if (initializedSuccessfully == false)
                        {
                            DisconnectDevice(deviceAddress);
                        }
                    }
                }

                // Cleared after the loop, whether it ended by break or by running out of devices.
                AlreadyConnecting = false;
            }
            else
            {
                // The wait comes before the restart, so a missing device is looked for again about
                // 5.5 s later.
                await Task.Delay(5000);
                checkForDevicesTimer.Start();
                Logger.Info("CheckForDevices Start");
            }
        }


        /// <summary>
        /// Connects one given address; 0 is treated as no device. A device not yet connected is
        /// first scanned for up to about 30 s. On success the discovery request is always sent, but
        /// timers start only if the address already has an entry, since this method does not create
        /// one; packets from an address without an entry are ignored.
        /// </summary>
        public async Task ConnectToDevice(ulong deviceAddress, bool reconnect)
        {
            var connect = false;
            if (deviceAddress > 0)
            {
                DeviceInfo foundDeviceInfo = null;
                var connected = await transferService.IsDeviceConnected(deviceAddress);
                if (connected)
                {
                    foundDeviceInfo = await transferService.GetConnectedDeviceInfo(deviceAddress);
                }
                else
                {
                    foundDeviceInfo = await ScanForDevice(deviceAddress);

                    if (foundDeviceInfo != null)
                    {
                        connect = true;
                    }
                }

                if (connect || connected)
                {
                    var initializedSuccessfully = await transferService.ConnectToDevice(deviceAddress, (int)TimeSpan.FromSeconds(30).TotalSeconds, reconnect);
                    if (initializedSuccessfully == true)
                    {
                        CancelReconnect = false;
                        SelectedDeviceAddress = deviceAddress;
                        // Null when the device was already connected and no connected info came
                        // back.
                        SelectedDeviceName = foundDeviceInfo?.Name;

                        var serenityCompanionDevice = SerenityCompanionDevices.FirstOrDefault(x => x.SelectedDeviceAddress == deviceAddress);
                        if (serenityCompanionDevice != null)
                        {
                            serenityCompanionDevice.getDiscoveryRetryCount = 0;
                            serenityCompanionDevice.getDiscoveryEndpointTimer.Start();
                            serenityCompanionDevice.getDiscoveryEndpointTimerStarted = DateTime.Now;

                            serenityCompanionDevice.activityCheckTimer.Start();
                            serenityCompanionDevice.lastActivityDate = DateTime.Now;
                        }

                        var discoverEndpointType = WebServiceAvailable ? DiscoveryEndpointType.Online : DiscoveryEndpointType.Local;
                        var packet = transferService.GetPacket(DeviceEndpointType.Info, SerenityMessage.CreateGetDiscoveryEndpoint((int)discoverEndpointType), true);

                        await transferService.SendCommand(deviceAddress, packet, packet.ListFrames);
                    }
                    else if (initializedSuccessfully == false)
                    {
                        DisconnectDevice(deviceAddress);
                    }
                }
            }
            else
            {
                Logger.Error("ConnectToDevice failed as garraNorItem was null");
            }
        }

        /// <summary>
        /// Raised by the device entry; disconnecting also schedules a new connection pass about 2.5
        /// s later.
        /// </summary>
        private void DeviceDisconnectNotification(ulong deviceAddress)
        {
            //Device disconnected due to activity monitoring
            DisconnectDevice(deviceAddress);
        }

        /// <summary>
        /// Restarts the discovery timer and sends the discovery request again with the current
        /// endpoint type; the request goes out even when no entry matches the address.
        /// </summary>
        private async void RetryDiscoveryNotification(ulong deviceAddress)
        {
            var serenityCompanionDevice = SerenityCompanionDevices.FirstOrDefault(x => x.SelectedDeviceAddress == deviceAddress);
            if (serenityCompanionDevice != null)
            {
                serenityCompanionDevice.getDiscoveryEndpointTimer.Start();
                serenityCompanionDevice.getDiscoveryEndpointTimerStarted = DateTime.Now;
            }
            var discoverEndpointType = WebServiceAvailable ? DiscoveryEndpointType.Online : DiscoveryEndpointType.Local;
            var packet = transferService.GetPacket(DeviceEndpointType.Info, SerenityMessage.CreateGetDiscoveryEndpoint((int)discoverEndpointType), true);
            
            await transferService.SendCommand(deviceAddress, packet, packet.ListFrames);
        }

        /// <summary>
        /// Disconnects at once, then after 2 s restarts the 500 ms check timer; Stop before Start
        /// throws away any countdown already running, so the next pass begins about 2.5 s after
        /// this call. Callers do not wait for the delay.
        /// </summary>
        public async void DisconnectDevice(ulong deviceAddress)
        {
            transferService.DisconnectDevice(deviceAddress);

            await Task.Delay(TimeSpan.FromSeconds(2));

            checkForDevicesTimer.Stop();
            checkForDevicesTimer.Start();
            Logger.Info("CheckForDevices Stop / Start");
        }

        /// <summary>
        /// Returns a new list holding the same DeviceInfo objects, so callers can change the list
        /// without touching the transfer service's one.
        /// </summary>
        public List<DeviceInfo> GetAvailableDevices()
        {
            List<DeviceInfo> availableDevices = new List<DeviceInfo>();
            var devices = transferService.GetAvailableDevices();
            foreach (var device in devices)
            {
                availableDevices.Add(device);
            }

            return availableDevices;
        }

        /// <summary>
        /// The start call is not awaited, so this returns before scanning has started.
        /// </summary>
        public void StartScanning(bool clear)
        {
            transferService.StartScanning(clear);
        }

        public void StopScanning()
        {
            transferService.StopScanning();
        }
        #endregion

        #region REGISTRY METHODS
        /// <summary>
        /// Reads the last selected address and name from the settings subkey under registryKey. A
        /// missing subkey still returns true with 0 and an empty name; an exception returns false
        /// with those same values.
        /// </summary>
        bool ReadRegistry(RegistryKey registryKey, out ulong lastSelectedDeviceAddress, out string lastSelectedDeviceName)
        {
            ulong address = 0;
            string name = "";
            bool result = false;
            try
            {
                Logger.Debug($"Reading registry key {registryKey}");
                using (RegistryKey vgKey = registryKey.OpenSubKey(Constants.Settings.RegistrySubKey, true))
                {
                    if (vgKey != null)
                    {
                        // The default 0 applies when the value is absent; Convert accepts a stored
                        // number or a numeric string.
                        address = Convert.ToUInt64(vgKey.GetValue(Constants.Settings.LastSelectedGarraNorAddress, 0));
                        name = Convert.ToString(vgKey.GetValue(Constants.Settings.LastSelectedGarraNorName, ""));
                    }
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to read registry {registryKey} Exception: {ex}");
            }
            lastSelectedDeviceAddress = address;
            lastSelectedDeviceName = name;

            return result;
        }


        #endregion

        /// <summary>
        /// Handles every received packet: an address without an entry is dropped, otherwise its
        /// activity time is refreshed and the payload is rebuilt by endpoint. Frames are ordered by
        /// FrameId, joined and cut to PacketLength. Example: two 20-byte frames with PacketLength
        /// 30 give all of frame 1 and the first 10 bytes of frame 2.
        /// </summary>
        private async void PacketNotification(PacketReceivedArgs e)
        {
            var packet = e.Packet;
            var deviceAddress = e.DeviceAddress;

            var serenityCompanionDevice = SerenityCompanionDevices.FirstOrDefault(x => x.SelectedDeviceAddress == deviceAddress);
            if (serenityCompanionDevice != null)
            {
                serenityCompanionDevice.lastActivityDate = DateTime.Now;
            }
            else
            {
                return;
            }

            // A null packet or header matches no case and the packet is ignored after the activity
            // update.
            switch (packet?.ControlFrameHeader?.EndpointType)
            {
                case DeviceEndpointType.Info:
                    {
                        var bytes = packet.ListFrames.OrderBy(x => x.FrameId).SelectMany(x => x.FrameData).Take(packet.ControlFrameHeader.PacketLength).ToList();
                        var messageBase = MessageBaseHelper.UnpackMessage<MessageBase>(bytes.ToArray());
                        Logger.Info($"Message Type: {messageBase?.MessageType}");
                        // Info replies are not checked against the message sequence number;
                        // Peripheral replies are.
                        if (messageBase != null)
                        {
                            switch (messageBase.MessageType)
                            {
                                case (int)SerenityMessageType.GetDiscoveryEndpointAck:
                                    {
                                        // Stopping the discovery timer ends retries for this
                                        // device; the time since it started is logged as the round
                                        // trip.
                                        serenityCompanionDevice.getDiscoveryEndpointTimer.Stop();
                                        var duration = (DateTime.Now - serenityCompanionDevice.getDiscoveryEndpointTimerStarted).TotalMilliseconds;
                                        var response = MessageBaseHelper.UnpackMessage<GetDiscoveryEndpointAck>(bytes.ToArray());
                                        Logger.Info($"Get Discovery Endpoint: {duration}ms");
                                        if (response != null)
                                        {
                                            var listEndpoint = response.GetListEndpoints(bytes.ToArray());
                                            // Transaction-state polling starts only when the
                                            // device lists both the Peripheral and the Credentials
                                            // endpoint; otherwise nothing more is sent.
                                            if (listEndpoint.Contains((int)DeviceEndpointType.Peripheral) &&
                                                listEndpoint.Contains((int)DeviceEndpointType.Credentials))
                                            {
                                                serenityCompanionDevice.getTransactionStateTimer.Start();
                                                serenityCompanionDevice.getTransactionStateTimerStarted = DateTime.Now;

                                                var transactionStatePacket = transferService.GetPacket(DeviceEndpointType.Peripheral, SerenityMessage.CreateGetTransactionState(), true);
                                                await transferService.SendCommand(deviceAddress, transactionStatePacket, transactionStatePacket.ListFrames);
                                            }
                                        }
                                    }
                                    break;
                                case (int)SerenityMessageType.GetDiscoveryEndpointVersionAck:
                                    {
                                        // Handled exactly like the plain ack, with the versioned
                                        // message type for unpacking.
                                        serenityCompanionDevice.getDiscoveryEndpointTimer.Stop();
                                        var duration = (DateTime.Now - serenityCompanionDevice.getDiscoveryEndpointTimerStarted).TotalMilliseconds;
                                        var response = MessageBaseHelper.UnpackMessage<GetDiscoveryEndpointVersionAck>(bytes.ToArray());
                                        Logger.Info($"Get Discovery Endpoint with Version: {duration}ms");
                                        if (response != null)
                                        {
                                            var listEndpoint = response.GetListEndpoints(bytes.ToArray());
                                            if (listEndpoint.Contains((int)DeviceEndpointType.Peripheral) &&
                                                listEndpoint.Contains((int)DeviceEndpointType.Credentials))
                                            {
                                                serenityCompanionDevice.getTransactionStateTimer.Start();
                                                serenityCompanionDevice.getTransactionStateTimerStarted = DateTime.Now;

                                                var transactionStatePacket = transferService.GetPacket(DeviceEndpointType.Peripheral, SerenityMessage.CreateGetTransactionState(), true);
                                                await transferService.SendCommand(deviceAddress, transactionStatePacket, transactionStatePacket.ListFrames);
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            Logger.Error($"Sequence number does not match, expected {MessageBaseHelper.MessageSequenceNumber} but got {messageBase?.MSeq}");
                        }
                    }
                    break;
                case DeviceEndpointType.Peripheral:
                    {
                        var bytes = packet.ListFrames.OrderBy(x => x.FrameId).SelectMany(x => x.FrameData).Take(packet.ControlFrameHeader.PacketLength).ToList();
                        var messageBase = MessageBaseHelper.UnpackMessage<MessageBase>(bytes.ToArray());
                        Logger.Info($"Message Type: {messageBase?.MessageType}");
                        // A reply whose sequence number differs from the last one sent is logged
                        // and dropped.
                        if (messageBase != null && messageBase.MSeq == MessageBaseHelper.MessageSequenceNumber)
                        {
                            switch (messageBase.MessageType)
                            {
                                case (int)SerenityMessageType.GetTransactionStateAck:
                                    {
                                        // Stops the timer started with the request and logs how
                                        // long the reply took.
                                        serenityCompanionDevice.getTransactionStateTimer.Stop();
                                        var duration = (DateTime.Now - serenityCompanionDevice.getTransactionStateTimerStarted).TotalMilliseconds;

                                        var response = MessageBaseHelper.UnpackMessage<GetTransactionStateAck>(bytes.ToArray());
                                        Logger.Info($"Get Transaction State Status: {(GarraNorAckType?)response?.Status} in {duration}ms");
                                        // Standby and Idle both lead to another poll after 1 s.
                                        // Any other status, or an unreadable reply, ends polling
                                        // until something else sends a new request.
                                        switch (response?.Status)
                                        {
                                            case (int)GarraNorAckType.Standby:
                                            case (int)GarraNorAckType.Idle:
                                                {
                                                    await Task.Delay(TimeSpan.FromSeconds(1));

                                                    serenityCompanionDevice.getTransactionStateTimer.Start();
                                                    serenityCompanionDevice.getTransactionStateTimerStarted = DateTime.Now;

                                                    var transactionStatePacket = transferService.GetPacket(DeviceEndpointType.Peripheral, SerenityMessage.CreateGetTransactionState(), true);
                                                    await transferService.SendCommand(deviceAddress, transactionStatePacket, transactionStatePacket.ListFrames);
                                                }
                                                break;
                                        }
                                    }
                                    break;
                                // Blocked and Busy both poll transaction state again after 1 s;
                                // any other status sends nothing further.
                                case (int)SerenityMessageType.GetWindowsCredentialsAck:
                                case (int)SerenityMessageType.GetWindowsCredentialsWithSystemAlive:
                                    {
                                        var response = MessageBaseHelper.UnpackMessage<GetWindowsCredentialsResponse>(bytes.ToArray());
                                        if (response?.Status == (int)GarraNorStatus.Success)
                                        {
                                            var encryptedPassword = ByteArray.ByteArrayToString(response.EncryptedPassword);
                                        }
                                        else if (response?.Status == (int)GarraNorStatus.Blocked)
                                        {
                                            await Task.Delay(TimeSpan.FromSeconds(1));

                                            serenityCompanionDevice.getTransactionStateTimer.Start();
                                            serenityCompanionDevice.getTransactionStateTimerStarted = DateTime.Now;

                                            var transactionStatePacket = transferService.GetPacket(DeviceEndpointType.Peripheral, SerenityMessage.CreateGetTransactionState(), true);
                                            await transferService.SendCommand(deviceAddress, transactionStatePacket, transactionStatePacket.ListFrames);
                                        }
                                        else if (response?.Status == (int)GarraNorStatus.Busy)
                                        {
                                            await Task.Delay(TimeSpan.FromSeconds(1));
                                            serenityCompanionDevice.getTransactionStateTimer.Start();
                                            serenityCompanionDevice.getTransactionStateTimerStarted = DateTime.Now;

                                            var transactionStatePacket = transferService.GetPacket(DeviceEndpointType.Peripheral, SerenityMessage.CreateGetTransactionState(), true);
                                            await transferService.SendCommand(deviceAddress, transactionStatePacket, transactionStatePacket.ListFrames);
                                        }
                                    }
                                    break;
                                case (int)SerenityMessageType.DeviceUpdateAck:
                                    {
                                        var response = MessageBaseHelper.UnpackMessage<DeviceActivationAck>(bytes.ToArray());
                                    }
                                    break;
                                case (int)SerenityMessageType.DeviceUpdateResponse:
                                    {
                                        var response = MessageBaseHelper.UnpackMessage<DeviceActivationResponse>(bytes.ToArray());
                                    }
                                    break;
                                case (int)SerenityMessageType.ChangePinAck:
                                    {
                                        var response = MessageBaseHelper.UnpackMessage<ChangePINResponse>(bytes.ToArray());
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            Logger.Error($"Sequence number does not match, expected {MessageBaseHelper.MessageSequenceNumber} but got {messageBase?.MSeq}");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only ConnectionTimeout is acted on, and only for a tracked address: the discovery timer
        /// is stopped so no retry fires, then the device is disconnected, which schedules a new
        /// pass.
        /// </summary>
        private async void OnDeviceNotification(NotificationArgs e)
        {
            var notification = e.NotificationType;
            var deviceAddress = e.DeviceAddress;
            var serenityCompanionDevice = SerenityCompanionDevices.FirstOrDefault(x => x.SelectedDeviceAddress == deviceAddress);
            if (serenityCompanionDevice != null)
            {
                switch (notification)
                {
                    case NotificationType.ConnectionTimeout:
                        {
                            serenityCompanionDevice.getDiscoveryEndpointTimer.Stop();
                            DisconnectDevice(deviceAddress);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// EWX_FORCE ends processes without asking them to save; returns the Win32 result, false on
        /// failure.
        /// </summary>
        public bool WindowsLogOff()
        {
            return ExitWindowsEx((uint)Enum.ExitWindowsFlags.EWX_FORCE, 0);
        }

        /// <summary>
        /// Kills the pipe server first so pipe clients cannot start new work, then disconnects each
        /// tracked device.
        /// </summary>
        public void Cleanup()
        {
            StopNamedPipeServer();

            foreach(var item in SerenityCompanionDevices)
            {
                transferService.DisconnectDevice(item.SelectedDeviceAddress);
            }
        }
    }
}
