/*
 * Drives three Windows Bluetooth sources into one view of nearby cards. A passive advertisement
 * watcher fills a list that a one-second timer ages, a paired-device watcher fills a second list,
 * and a five-second cache of paired enumerations fills a third; GetAvailableDevices merges all
 * three with the live sessions. Whether the advertisement watcher runs is decided only by
 * ApplyScanState, from two string sets: leases that want it and suppressions that forbid it.
 * Connects go through a per-device coordinator into InitializeServiceAsync, which finds the card
 * and keeps scanning suppressed for the attempt. It reuses or tears down any existing Device for
 * the address, then registers the new one in the connecting list and then the connected list.
 * Teardowns are remembered per address so the next connect can wait for the old link to drop, and
 * a session that heard nothing over a surviving link marks that link stale for a longer wait.
 */
using TransferService.Core.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorlaDex.Common.Utilities;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;
using DorlaDex.Common.TransferService.BluetoothLE.Consts;
using DorlaDex.Common.TransferService.BluetoothLE.Models;
using DorlaDex.Common.TransferService.Core;
using DorlaDex.Common.TransferService.Core.Consts;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.BluetoothLE
{
	/// <summary>
	/// Holds all state for one adapter; every list is guarded by its own lock object and read
	/// through ToList snapshots, so callers and event handlers never iterate a list another thread
	/// is changing.
	/// </summary>
	public class BluetoothLEImpl
	{
		/// <summary>
		/// Set only after both watchers have been initialised by InitBluetooth, and cleared by
		/// ClearBluetooth; it gates re-initialisation, not whether Bluetooth works, since it is set
		/// even when LE is unsupported and the watchers stay null.
		/// </summary>
		private bool BluetoothInitDone = false;

		/// <summary>
		/// Cached result of Radio.RequestAccessAsync; access is requested again on each
		/// InitBluetoothRadio call until it reads Allowed, and it is reset to Unspecified when the
		/// adapter is missing or an exception occurs.
		/// </summary>
		private RadioAccessStatus radioAccessStatus = RadioAccessStatus.Unspecified;
		/// <summary>
		/// Adapter, radio and last radio state are fetched lazily by InitBluetoothRadio and kept
		/// until ResetAdapterStatus clears them; the state is refreshed by the radio's StateChanged
		/// event, and GetBluetoothStateAsync reads this cached value rather than querying the
		/// radio.
		/// </summary>
		private BluetoothAdapter bluetoothAdapter = null;
		private Radio bluetoothRadio = null;
		private RadioState bluetoothRadioState = RadioState.Unknown;
		/// <summary>
		/// Paired-device watcher; null until InitDeviceWatcher creates it, and set back to null by
		/// ClearDeviceWatcher, including when EnsureWatcherRunning finds it aborted.
		/// </summary>
		public DeviceWatcher DeviceWatcher { get; set; }
		/// <summary>
		/// Passive advertisement watcher, created by InitAdvertisementWatcher and replaced only
		/// through ClearAdvertisementWatcher followed by a fresh start.
		/// </summary>
		private BluetoothLEAdvertisementWatcher advertisementWatcher = null;

		/// <summary>
		/// One-second repeating timer that ages advertisement entries and rolls the scan metrics
		/// window; it is started and stopped with the advertisement watcher, and created and
		/// disposed with it.
		/// </summary>
		private System.Timers.Timer advertisementWatcherTimer = null;
		/// <summary>
		/// Set this if we got connection timeout exception, so that full range of advertising devices can be displayed
		/// </summary>
		private bool showPairedDevices { get; set; } = false;

		/// <summary>
		/// List of discovered devices
		/// </summary>
		private readonly object discoveredDevicesLock = new object();
		/// <summary>
		/// Paired cards reported by the device watcher; entries are matched by Address on add and
		/// by the watcher Id on update and removal, all under discoveredDevicesLock.
		/// </summary>
		List<DeviceInfo> listDiscoveredDevices = new List<DeviceInfo>();

		/// <summary>
		/// True while the watcher is wanted - lets a watcher that races away from us be restarted
		/// </summary>
		private bool deviceWatcherWanted = false;
		/// <summary>
		/// Serialises EnsureWatcherRunning so the radio-on handler, the Stopped handler and
		/// StartWatcher cannot create or start the device watcher concurrently.
		/// </summary>
		private readonly SemaphoreSlim watcherApplyGate = new SemaphoreSlim(1, 1);

		// The link the driver drops moments after a session ends is an OS detail we cannot touch
		// Connect over it within this wait and the later teardown removes a link the new session needs
		private const int LinkDropWaitSeconds = 8;

		// Read the card's connection parameters rather than waiting blind
		private const int LinkDropPendingSeconds = 60;

		/// <summary>
		/// Wait when the status register says the session on the link was invalidated by the card
		/// rebooting.  Descoping just runs the remaining lease out, so that window contains the
		/// card's boot - its in-tariff transaction work can block for a few seconds before the
		/// very wake that rebuilds the session
		/// </summary>
		private const int LinkDropWaitSecondsStale = 20;

		// A paired discovery is async per call; re-enumerating it for every advertisement queues
		// enough of them to confuse the system for longer than this - enough to hold the list for tens of seconds
		private const int PairedDevicesCacheSeconds = 5;

		/// <summary>
		/// Guards listAdvertisementDevice, which the Received handler, the aging timer,
		/// ForgiveScanOffPeriod and the readers all touch from different threads.
		/// </summary>
		private object deviceInformationLock = new Object();

		/// <summary>
		/// Address to the time a session for it was torn down; HasPendingLinkDrop reads it without
		/// removing, WaitForLinkDrop removes it, and entries older than LinkDropPendingSeconds are
		/// treated as absent.
		/// </summary>
		private readonly ConcurrentDictionary<ulong, DateTime> pendingLinkDrop = new ConcurrentDictionary<ulong, DateTime>();
		/// <summary>
		/// Address to the time a session over a surviving link ended having received nothing;
		/// TakeSuspectedStaleLink consumes the entry and selects the longer
		/// LinkDropWaitSecondsStale wait.
		/// </summary>
		private readonly ConcurrentDictionary<ulong, DateTime> suspectedStaleLink = new ConcurrentDictionary<ulong, DateTime>();

		// Paired devices are cached between discoveries - only the first discovery, or one past the interval, pays for calls into the system
		private object pairedDevicesLock = new Object();
		/// <summary>
		/// Last paired enumeration, filtered to the vendor prefix; it is replaced as a whole on
		/// refresh and never edited in place, so snapshots taken earlier stay consistent.
		/// </summary>
		List<DeviceInfo> listPairedDevices = new List<DeviceInfo>();
		/// <summary>
		/// Allows one FindAllAsync enumeration at a time; callers arriving while one runs wait and
		/// then find the cache fresh.
		/// </summary>
		private readonly SemaphoreSlim pairedDevicesRefreshGate = new SemaphoreSlim(1, 1);
		/// <summary>
		/// UTC time of the last refresh; MinValue makes the cache stale, which is how
		/// InvalidatePairedDevices forces the next query to enumerate.
		/// </summary>
		private DateTime pairedDevicesLastRefresh = DateTime.MinValue;

		/// <summary>
		/// Guards both session lists; it is held only around list access, never across an await.
		/// </summary>
		private readonly object connectedDevicesLock = new Object();
		/// <summary>
		/// Device objects whose connect is in progress; an address listed here makes a further
		/// connect log and skip, and the entry is removed in a finally whether the connect
		/// succeeds, fails or throws.
		/// </summary>
		List<Device> listConnectingDevices = new List<Device>();
		/// <summary>
		/// Device objects whose connect succeeded; GetDeviceFromAddress, SendCommand and SendStatus
		/// look only here, and RemoveDisconnectedDevice removes an entry from both lists.
		/// </summary>
		List<Device> listConnectedDevices = new List<Device>();

		/// <summary>
		/// One entry per vendor-prefixed address heard advertising, with its count, last signal and
		/// timestamp; ClearDiscoveredDevices swaps in a new list rather than clearing, so a
		/// snapshot taken under the lock stays intact.
		/// </summary>
		private List<AdvertisementDevice> listAdvertisementDevice = new List<AdvertisementDevice>();

		// The scan is a single radio with finite OTA airtime, so our own discovery load reduces
		// how often it hears each device it is waiting for - follow whether the connect is even getting the chance to fire
		private long advertisementsReceived;
		/// <summary>
		/// Counts advertisements from the vendor prefix with a usable signal; like
		/// advertisementsReceived, it is incremented with Interlocked and swapped to zero when
		/// LogScanMetrics closes a window.
		/// </summary>
		private long advertisementsMatched;
		private const int ScanMetricsWindowSeconds = 60;
		/// <summary>
		/// Start of the current metrics window; the timer calls LogScanMetrics once 60 seconds have
		/// passed since it, and LogScanMetrics moves it to now.
		/// </summary>
		private DateTime scanMetricsWindowStart = DateTime.Now;
		// Scanning is off for most of each revolution on one radio, which is the main headroom we have
		private DateTime scanOnSince = DateTime.MinValue;
		/// <summary>
		/// Scanning time accumulated by StopAdvertisementWatcher within the current metrics window;
		/// scanOnSince is MinValue whenever the watcher is not counted as running.
		/// </summary>
		private TimeSpan scanOnElapsed = TimeSpan.Zero;
		/// <summary>
		/// When the watcher last stopped; ForgiveScanOffPeriod consumes it on the next successful
		/// start, and MinValue means there is no off period to forgive.
		/// </summary>
		private DateTime advertisementScanStoppedAt = DateTime.MinValue;

		/// <summary>
		/// Seconds of scanning, summed over consecutive metrics windows, in which no advertisement
		/// at all arrived; any window that hears one resets it.
		/// </summary>
		private double deafScanSeconds;
		/// <summary>
		/// A scan running throughout a 60-second window adds about 60 per silent window, so the
		/// first such window logs the warning and the second triggers the rebuild; a scan on half
		/// the time takes three windows (30, 60, 90).
		/// </summary>
		private const double DeafScanSecondsBeforeRestart = 90;
		private const double DeafScanSecondsBeforeWarning = 30;

		// Time a new connection gets before advertisements resume
		private const int ConnectSettleMs = 750;

		/// <summary>
		/// GUIDs of all attributes being retrieved from device information
		/// </summary>
		private string[] GetPropertiesToRetrieve = {
			DeviceInformationProperties.ContainerId,
			DeviceInformationProperties.FriendlyName,
			DeviceInformationProperties.DeviceAddress,
			DeviceInformationProperties.SignalStrength,
			DeviceInformationProperties.IsConnected,
			DeviceInformationProperties.IsConnectable,
			DeviceInformationProperties.Connected,
			DeviceInformationProperties.IsPaired,
			DeviceInformationProperties.CanPair
		};

		// Callers that want the scan running, and reasons it must stay off regardless
		private readonly object scanStateLock = new object();
		/// <summary>
		/// Owners that want the scan; as a set, a repeated acquire by one owner is still one lease
		/// and one release ends it, and names compare case-insensitively.
		/// </summary>
		private readonly HashSet<string> scanLeases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Reasons the scan must stay off; any single entry overrides every lease.
		/// </summary>
		private readonly HashSet<string> scanSuppressions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Serialises ApplyScanState and the clearing step of RebuildAdvertisementWatcher, so a
		/// start, a stop and a rebuild never interleave on the watcher.
		/// </summary>
		private readonly SemaphoreSlim scanApplyGate = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Owner used when a caller passes null or empty, and by StartScanning, StopScanning and
		/// the radio-on handler, so all of those share one lease.
		/// </summary>
		private const string LegacyScanOwner = "legacy";
		/// <summary>
		/// Incremented per connect attempt so each attempt's lease and suppression name is unique,
		/// and two attempts for one address never release each other's entries.
		/// </summary>
		private int connectScanSequence;

		/// <summary>
		/// For a prefix of n hex digits the shift is (12 - n) * 4 bits; six digits give 24, so
		/// shifting a 48-bit address right by it leaves only the top 24 bits to compare with
		/// VendorOuiPrefix.
		/// </summary>
		private static readonly int VendorOuiShift = (12 - GattGUID.VendorOIU.Length) * 4;
		/// <summary>
		/// The prefix string parsed as hex, compared against shifted addresses in the Received
		/// handler with no string formatting per advertisement.
		/// </summary>
		private static readonly ulong VendorOuiPrefix = Convert.ToUInt64(GattGUID.VendorOIU, 16);

		public delegate void DeviceNotificationHandler(NotificationArgs e);
		/// <summary>
		/// Raised for every notification from a connected Device, and for the Disconnected and mock
		/// notifications raised here; subscribers run on the thread that raised it.
		/// </summary>
		public event DeviceNotificationHandler DeviceNotification;
		private IServiceConfig serviceConfig;
		private DorlaDex.Common.Utilities.ILogger Logger;

		/// <summary>
		/// Queues operations per device address, so concurrent ConnectToDevice calls for one card
		/// run one after another.
		/// </summary>
		private readonly DeviceConnectionCoordinator connectionCoordinator;

		public BluetoothLEImpl(DorlaDex.Common.Utilities.ILogger? Logger, IServiceConfig serviceConfig)
		{
			Init(Logger);

			this.serviceConfig = serviceConfig;
			// The coordinator shares the logger; serviceConfig is only passed on to each Device
			// built in InitializeServiceAsync.
			connectionCoordinator = new DeviceConnectionCoordinator(Logger);
		}

		private void Init(DorlaDex.Common.Utilities.ILogger? Logger)
		{
			this.Logger = Logger;
		}

		public CommsType GetCommsType()
		{
			return CommsType.BluetoothLE;
		}


		public async Task InitBluetooth()
		{
			if (!BluetoothInitDone)
			{
				// Runs once until ClearBluetooth; the advertisement watcher is created here but
				// not started, because starting is left to the scan leases.
				await InitAdvertisementWatcher();
				// Watch paired devices rather than advertisement handlers - an advertisement only
				// says a card was heard, the paired device goes online when it can accept connections
				await InitDeviceWatcher();
				BluetoothInitDone = true;
			}
		}

		public void ClearBluetooth()
		{
			// Only the device watcher is torn down; the advertisement watcher, its timer and the
			// radio subscription stay, so a later InitBluetooth reuses them.
			BluetoothInitDone = false;
			// Cleared before the teardown, so EnsureWatcherRunning or the Stopped handler do not
			// bring the watcher back while it is being removed.
			deviceWatcherWanted = false;

			ClearDeviceWatcher();
		}

		private void ClearDeviceWatcher()
		{
			if (DeviceWatcher != null)
			{
				// Handlers are detached before Stop, so the Stopped handler cannot see this stop
				// and restart the watcher, and late Added or Updated events do not reach the
				// lists.
				DeviceWatcher.Added -= DeviceWatcher_DeviceAdded;
				DeviceWatcher.Updated -= DeviceWatcher_DeviceUpdated;
				DeviceWatcher.Removed -= DeviceWatcher_DeviceRemoved;
				DeviceWatcher.EnumerationCompleted -= DeviceWatcher_EnumerationCompleted;
				DeviceWatcher.Stopped -= DeviceWatcher_Stopped;
				try
				{
					if (IsWatcherStarted(DeviceWatcher))
					{
						// Stop is only called in Started or EnumerationCompleted, the states
						// IsWatcherStarted accepts; a failure is logged and the reference is
						// dropped anyway.
						DeviceWatcher.Stop();
					}
				}
				catch (Exception ex)
				{
					Logger.Debug("ClearDeviceWatcher " + ex.Message);
				}
				DeviceWatcher = null;
			}
		}

		private async Task InitAdvertisementWatcher()
		{
			// Requires radio access and an adapter reporting LE support; when either is missing
			// the watcher stays null, and every later scan start tries to create it again.
			await InitBluetoothRadio();
			var isBluetoothLowEnergySupported = await IsBluetoothLowEnergySupported();
			if (isBluetoothLowEnergySupported)
			{
				if (advertisementWatcher == null)
				{
					// Active scanning meant scanning and activity clashing on one radio dropped what it received

					advertisementWatcher = new BluetoothLEAdvertisementWatcher()
					{
						ScanningMode = BluetoothLEScanningMode.Passive,

						SignalStrengthFilter = { SamplingInterval = TimeSpan.FromMilliseconds(1000) }
					};
					// Handlers are attached once per watcher object and detached only in
					// ClearAdvertisementWatcher, which is why a rebuilt watcher needs this method
					// to run again.
					advertisementWatcher.Received += AdvertisementWatcher_Received;
					advertisementWatcher.Stopped += AdvertisementWatcher_Stopped;
					// The timer is created stopped; StartAdvertisementWatcher restarts it on each
					// start, and its Elapsed handler does the aging and the metrics.
					advertisementWatcherTimer = new System.Timers.Timer(1000);
					advertisementWatcherTimer.AutoReset = true;
					advertisementWatcherTimer.Elapsed += AdvertisementWatcherTimer_Elapsed;
				}
			}
			else
			{
				Logger.Error("Bluetooth Low Energy is not supported");
			}
		}

		private async Task InitDeviceWatcher()
		{
			await InitBluetoothRadio();
			var isBluetoothLowEnergySupported = await IsBluetoothLowEnergySupported();
			if (isBluetoothLowEnergySupported)
			{
				// Returns early when a watcher already exists, so EnsureWatcherRunning must clear
				// an aborted watcher before this will build a new one.
				if (DeviceWatcher != null)
				{
					return;
				}

				// Filter on the paired state rather than using GetDeviceSelectorFromDeviceName, which only returns connectable devices
				DeviceWatcher = DeviceInformation.CreateWatcher(BluetoothLEDevice.GetDeviceSelectorFromPairingState(true), GetPropertiesToRetrieve, DeviceInformationKind.AssociationEndpointContainer);
				// With the paired selector and the AssociationEndpointContainer kind, the watcher
				// yields one entry per paired container carrying the properties in
				// GetPropertiesToRetrieve; events are wired here, and EnsureWatcherRunning starts
				// it.
				DeviceWatcher.Added += DeviceWatcher_DeviceAdded;
				DeviceWatcher.Updated += DeviceWatcher_DeviceUpdated;
				DeviceWatcher.Removed += DeviceWatcher_DeviceRemoved;
				DeviceWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;
				DeviceWatcher.Stopped += DeviceWatcher_Stopped;
			}
			else
			{
				Logger.Error("Bluetooth Low Energy is not supported");
			}

		}

		private async Task InitBluetoothRadio()
		{
			try
			{
				// Access is re-requested on each call until it is allowed, so a denial is retried
				// next time rather than remembered.
				if (radioAccessStatus != RadioAccessStatus.Allowed)
				{
					radioAccessStatus = await Radio.RequestAccessAsync();
				}

				if (radioAccessStatus == RadioAccessStatus.Allowed)
				{
					if (bluetoothAdapter == null)
					{
						// The adapter and radio are cached after the first success; later calls
						// fetch only the missing piece.
						bluetoothAdapter = await BluetoothAdapter.GetDefaultAsync();
					}

					if (bluetoothAdapter != null)
					{
						if (bluetoothRadio == null)
						{
							bluetoothRadio = await bluetoothAdapter.GetRadioAsync();
							if (bluetoothRadio != null)
							{
								// The state is seeded here and kept current by StateChanged,
								// subscribed once per radio object; ResetAdapterStatus
								// unsubscribes, so the next call can fetch and subscribe a new
								// radio.
								bluetoothRadioState = bluetoothRadio.State;
								Logger.Info($"{bluetoothRadio.Name} {bluetoothRadio.State}");
								// Register for radio state changes so we can off / on the device as well as monitor the current state

								bluetoothRadio.StateChanged += BluetoothRadio_StateChanged;
							}
							else
							{
								Logger.Error("bluetoothRadio null");
							}
						}

					}
					else
					{
						Logger.Error("bluetoothAdapter null");
						// Resetting access makes the next call request access again as well as
						// retry the adapter.
						radioAccessStatus = RadioAccessStatus.Unspecified;
					}
				}
				else
				{
					Logger.Error($"RequestAccessAsync access {radioAccessStatus}");
				}
			}
			catch (Exception ex)
			{
				Logger.Error("InitBluetoothRadio " + ex.Message);
				// Any exception resets access, so the whole sequence is retried on the next call.
				radioAccessStatus = RadioAccessStatus.Unspecified;
			}
		}

		async void BluetoothRadio_StateChanged(Radio sender, object args)
		{
			Logger.Info($"BluetoothRadio_StateChanged {sender.State}");
			// Compares the previous cached state with the new one, so only an off-to-on transition
			// restarts scanning and the device watcher; a repeated On event does nothing.
			var prevBluetoothState = bluetoothRadioState == RadioState.On;
			bluetoothRadioState = sender.State;
			// Any state other than On releases only the legacy lease; leases and suppressions held
			// by other owners are untouched.
			if (sender.State == RadioState.On)
			{
				if (!prevBluetoothState)
				{
					// The one-second wait comes before any restart; StartScanning adds the legacy
					// lease, so the scan comes back wanted even if no caller held a lease before
					// the radio went off.
					await Task.Delay(1000);
					await StartScanning(true);
					await EnsureWatcherRunning();
				}
			}
			else
			{
				// Advertisements will stop coming once it is off
				await StopScanning();
			}
		}

		/// <summary>
		/// Returns state of Ble
		/// </summary>
		/// <returns></returns>
		public async Task<bool> IsBluetoothLowEnergySupported()
		{
			// Each call goes through InitBluetoothRadio, so it also retries access and adapter
			// lookup; with no adapter the answer is false.
			var bleSupported = false;
			await InitBluetoothRadio();
			if (bluetoothAdapter != null)
			{
				bleSupported = bluetoothAdapter.IsLowEnergySupported;
			}
			return bleSupported;
		}

		public async Task<string> GetBluetoothAdapterAddress()
		{
			string bluetoothAddress = string.Empty;
			await InitBluetoothRadio();
			if (bluetoothAdapter != null)
			{
				// x12 pads the 48-bit address to twelve lowercase hex digits, which are then split
				// into pairs, so 0x001A7DDA7113 becomes 00:1a:7d:da:71:13; with no adapter the
				// result is empty.
				bluetoothAddress = bluetoothAdapter.BluetoothAddress.ToString("x12");
				bluetoothAddress = string.Join(":", Enumerable
					.Range(0, bluetoothAddress.Length / 2)
					.Select(i => bluetoothAddress.Substring(i * 2, 2)));
			}

			return bluetoothAddress;
		}

		/// <summary>
		/// Returns state of Bluetooth radio
		/// </summary>
		/// <returns></returns>
		public async Task<bool> GetBluetoothStateAsync()
		{
			var radioState = false;
			// The radio is looked up only when missing; the answer comes from the cached state, so
			// it reflects the last StateChanged event rather than a fresh query.
			if (bluetoothRadio == null)
			{
				await InitBluetoothRadio();
			}

			if (bluetoothRadio != null)
			{
				radioState = bluetoothRadioState == RadioState.On;
			}

			return radioState;
		}

		public void ResetAdapterStatus()
		{
			// Unsubscribing before dropping the reference stops the old radio from updating
			// bluetoothRadioState after a new one is fetched; radioAccessStatus is kept, so access
			// is not requested again.
			if (bluetoothRadio != null)
			{
				try
				{
					bluetoothRadio.StateChanged -= BluetoothRadio_StateChanged;
				}
				catch (Exception ex)
				{
					Logger.Debug("ResetAdapterStatus " + ex.Message);
				}
			}
			bluetoothAdapter = null;
			bluetoothRadio = null;
			bluetoothRadioState = RadioState.Unknown;
		}

		/// <summary>
		/// Turns the Bluetooth radio off or on (true for on)
		/// </summary>
		/// <param name="bluetoothState"></param>
		/// <returns></returns>
		public async Task ChangeBluetoothStateAsync(bool bluetoothState)
		{
			// Needs a radio from InitBluetoothRadio, and without one the call does nothing; the
			// resulting state change arrives through BluetoothRadio_StateChanged, which restarts
			// or releases scanning.
			await InitBluetoothRadio();
			if (bluetoothRadio != null)
			{
				if (bluetoothState)
				{
					await bluetoothRadio.SetStateAsync(RadioState.On);
				}
				else
				{
					await bluetoothRadio.SetStateAsync(RadioState.Off);
				}
			}
		}

		/// <summary>
		/// Returns true if the advertisement watcher is started
		/// </summary>
		public bool IsScanning()
		{
			// A null watcher compares unequal to Started, so this is false before the watcher
			// exists; Created, Stopping, Stopped and Aborted also count as not scanning.
			return advertisementWatcher?.Status == BluetoothLEAdvertisementWatcherStatus.Started;
		}

		/// <summary>
		/// Registers an owner that wants the scan running
		/// </summary>
		public async Task<bool> AcquireScan(string owner, bool clear = false)
		{
			// Null or empty owners share the legacy lease.
			var scanOwner = string.IsNullOrEmpty(owner) ? LegacyScanOwner : owner;
			lock (scanStateLock)
			{
				scanLeases.Add(scanOwner);
			}

			if (clear)
			{
				// Clearing drops the advertisement history before the scan is applied, and clear
				// is passed on as forceRestart, so a running watcher is stopped and started again.
				ClearDiscoveredDevices();
			}

			Logger.Debug("AcquireScan " + scanOwner + " " + DescribeScanState());
			// Reports success when the scan is running after the apply, or when a suppression is
			// holding it off, because the lease then takes effect on the ResumeScan that lifts the
			// suppression.
			return await ApplyScanState(clear) || IsScanSuppressed();
		}

		public async Task ReleaseScan(string owner)
		{
			var scanOwner = string.IsNullOrEmpty(owner) ? LegacyScanOwner : owner;
			lock (scanStateLock)
			{
				// Removing an owner that holds no lease is harmless; the apply then stops the
				// watcher only if no lease remains.
				scanLeases.Remove(scanOwner);
			}

			Logger.Debug("ReleaseScan " + scanOwner + " " + DescribeScanState());
			await ApplyScanState();
		}

		/// <summary>
		/// Keeps the scan off for as long as the reason is held, whoever wants it running
		/// </summary>
		public async Task SuppressScan(string reason)
		{
			lock (scanStateLock)
			{
				// Adding a reason already held changes nothing, so one ResumeScan with that reason
				// lifts it however many times it was suppressed.
				scanSuppressions.Add(reason);
			}

			Logger.Debug("SuppressScan " + reason + " " + DescribeScanState());
			await ApplyScanState();
		}

		private async Task ResumeScanAfterSettle(string connectScanOwner)
		{
			try
			{
				// Runs without being awaited by the connect, so the caller returns while the
				// suppression still holds for ConnectSettleMs; the finally lifts it even if the
				// delay throws.
				await Task.Delay(ConnectSettleMs);
			}
			catch (Exception ex)
			{
				Logger.Debug("ResumeScanAfterSettle " + ex.Message);
			}
			finally
			{
				await ResumeScan(connectScanOwner);
			}
		}

		/// <summary>
		/// Lifting the last suppression lets the apply start the scan again if any lease remains.
		/// </summary>
		public async Task ResumeScan(string reason)
		{
			lock (scanStateLock)
			{
				scanSuppressions.Remove(reason);
			}

			Logger.Debug("ResumeScan " + reason + " " + DescribeScanState());
			await ApplyScanState();
		}

		public void ClearDiscoveredDevices()
		{
			lock (deviceInformationLock)
			{
				// A new list is assigned under the lock instead of clearing the old one, so
				// snapshots and the aging timer never see a list emptied underneath them.
				listAdvertisementDevice = new List<AdvertisementDevice>();
			}
		}

		private bool IsScanWanted()
		{
			lock (scanStateLock)
			{
				// The scan is wanted only with at least one lease and no suppression; for example,
				// leases {legacy, connect:...} with the suppression {connect:...} means off.
				return scanLeases.Count > 0 && scanSuppressions.Count == 0;
			}
		}

		private string DescribeAdvertisementHistory(ulong bluetoothAddress)
		{
			lock (deviceInformationLock)
			{
				// Used only for the connect log line; it reports how often and how recently the
				// card was heard, such as 12 advertisements, the last 0.8s ago.
				var advertisementDevice = listAdvertisementDevice.FirstOrDefault(x => x.Address == bluetoothAddress);
				if (advertisementDevice == null)
				{
					return "having heard no advertisements from it";
				}
				return $"having heard {advertisementDevice.Count} advertisements from it, last {(DateTimeOffset.Now - advertisementDevice.Timestamp).TotalSeconds:F1}s ago at {advertisementDevice.RawSignalStrengthInDBm}dB";
			}
		}

		private bool IsScanSuppressed()
		{
			lock (scanStateLock)
			{
				return scanSuppressions.Count > 0;
			}
		}

		private string DescribeScanState()
		{
			lock (scanStateLock)
			{
				var leases = scanLeases.Count > 0 ? string.Join(",", scanLeases) : "none";
				var suppressions = scanSuppressions.Count > 0 ? string.Join(",", scanSuppressions) : "none";
				return $"[leases {leases}] [suppressed by {suppressions}]";
			}
		}

		/// <summary>
		/// Starts or stops the advertisement watcher to match the leases and suppressions held
		/// </summary>
		private async Task<bool> ApplyScanState(bool forceRestart = false)
		{
			// The gate makes reading the wanted and running states and the resulting start or stop
			// one step, so two callers cannot both start the watcher.
			await scanApplyGate.WaitAsync();
			try
			{
				var scanWanted = IsScanWanted();
				var scanning = IsScanning();
				// Starts when the scan is wanted and not running, or on a forced restart even if
				// running; the radio must be on, otherwise false is returned without touching the
				// watcher.
				if (scanWanted && (!scanning || forceRestart))
				{
					var bluetoothAvailable = await GetBluetoothStateAsync();
					if (!bluetoothAvailable)
					{
						Logger.Debug($"bluetoothAvailable {bluetoothAvailable}");
						return false;
					}

					try
					{
						return await StartAdvertisementWatcher();
					}
					catch (Exception ex)
					{
						Logger.Error("StartScanning " + ex.Message);
						return false;
					}
				}

				// Stops only when nothing wants the scan; the false return tells callers the scan
				// is off.
				if (!scanWanted && scanning)
				{
					StopAdvertisementWatcher();
					return false;
				}

				// Otherwise the state already matches, and the result is just whether the watcher
				// is running.
				return scanning;
			}
			finally
			{
				scanApplyGate.Release();
			}
		}

		/// <summary>
		/// Legacy entry points; both use the shared legacy lease, so a StopScanning releases a
		/// StartScanning made by any other caller.
		/// </summary>
		public async Task<bool> StartScanning(bool clear = false)
		{
			return await AcquireScan(LegacyScanOwner, clear);
		}

		public async Task StopScanning()
		{
			await ReleaseScan(LegacyScanOwner);
		}

		public async Task ShowPairedDevices(bool showPairedDevices)
		{
			// Stores the flag and, when turning it on, refreshes the paired cache, subject to the
			// five-second freshness check.
			this.showPairedDevices = showPairedDevices;
			if (this.showPairedDevices)
			{
				await GetPairedDevices();
			}
		}

		/// <summary>
		/// Returns true if watcher is started
		/// </summary>
		/// <param name="watcher"></param>
		/// <returns></returns>
		private bool IsWatcherStarted(DeviceWatcher watcher)
		{
			// Started and EnumerationCompleted are both running states for a DeviceWatcher;
			// Stopping is excluded, so a stopping watcher is neither stopped again nor treated as
			// delivering events.
			return watcher?.Status == DeviceWatcherStatus.Started || watcher?.Status == DeviceWatcherStatus.EnumerationCompleted;
		}
		/// <summary>
		/// Returns if device watcher has been started
		/// </summary>
		/// <returns></returns>
		public bool IsWatcherRunning()
		{
			if (DeviceWatcher == null)
			{
				return false;
			}

			// Unlike IsWatcherStarted, this also counts Stopping as running for outside callers.
			var deviceWatcherStatus = DeviceWatcher.Status;
			return deviceWatcherStatus == DeviceWatcherStatus.Started || deviceWatcherStatus == DeviceWatcherStatus.EnumerationCompleted || deviceWatcherStatus == DeviceWatcherStatus.Stopping;
		}

		/// <summary>
		/// Returns true if the properties say the device is connected or connectable
		/// </summary>
		private bool IsConnectable(IReadOnlyDictionary<string, object> properties)
		{
			// Missing keys read as false; the result is true when the device is either connected
			// or connectable, and the raw values are logged.
			object objIsConnected = null;
			bool isConnected = false;
			if (properties.ContainsKey(DeviceInformationProperties.IsConnected))
			{
				properties.TryGetValue(DeviceInformationProperties.IsConnected, out objIsConnected);
				isConnected = Convert.ToBoolean(objIsConnected);
			}
			object objIsConnectable = null;
			bool isConnectable = false;
			if (properties.ContainsKey(DeviceInformationProperties.IsConnectable))
			{
				properties.TryGetValue(DeviceInformationProperties.IsConnectable, out objIsConnectable);
				isConnectable = Convert.ToBoolean(objIsConnectable);
			}
			Logger.Debug($"isConnected {objIsConnected} isConnectable {objIsConnectable}");
			return isConnected || isConnectable;
		}
		/// <summary>
		/// Adds paired devices to the watcher discovery list
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="deviceInformation"></param>
		private async void DeviceWatcher_DeviceAdded(DeviceWatcher sender, DeviceInformation deviceInformation)
		{

			// Event receipt might still be in progress if we stopped the watcher so check the status
			if (IsWatcherStarted(sender))
			{
				// The DeviceAddress property arrives as colon-separated hex, so colons are
				// stripped and the text uppercased before comparing with the vendor prefix;
				// devices without the property give an empty string and are skipped.
				if (GetDeviceMacAddress(deviceInformation.Properties).Replace(":", "").ToUpper().StartsWith(GattGUID.VendorOIU))
				{
					var deviceInfo = GetDeviceInfo(deviceInformation);
					lock (discoveredDevicesLock)
					{
						// Matched by Address, so a card already present keeps its entry and only
						// gains the watcher Id if it lacked one, since updates and removals find
						// entries by Id.
						var discoveredDevice = listDiscoveredDevices.FirstOrDefault(x => x.Address == deviceInfo.Address);
						if (discoveredDevice == null)
						{
							listDiscoveredDevices.Add(deviceInfo);
						}
						else
						{
							if (string.IsNullOrEmpty(discoveredDevice.Id))
							{
								discoveredDevice.Id = deviceInformation.Id;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Property of paired device changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="deviceInfoUpdate"></param>
		private async void DeviceWatcher_DeviceUpdated(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
		{

			// Event receipt might still be in progress if we stopped the watcher so check the status
			if (IsWatcherStarted(sender))
			{
				DeviceInfo deviceWatcherDevice;
				lock (discoveredDevicesLock)
				{
					// Find the corresponding updated DeviceInformation in the collection
					deviceWatcherDevice = listDiscoveredDevices.FirstOrDefault(x => x.Id == deviceInfoUpdate.Id);
				}
				if (deviceWatcherDevice != null)
				{
					// True when the update carries either key at all; absent keys read as false, so
					// without this gate an update about other properties would mark the card
					// disconnected.
					bool carriesConnectionState = deviceInfoUpdate.Properties.ContainsKey(DeviceInformationProperties.IsConnected) || deviceInfoUpdate.Properties.ContainsKey(DeviceInformationProperties.IsConnectable);
					bool connected = GetIsConnected(deviceInfoUpdate.Properties);
					bool isConnectable = GetIsConnectable(deviceInfoUpdate.Properties);
					if (carriesConnectionState)
					{
						// A connected card is shown as connectable too, matching GetDeviceInfo.
						deviceWatcherDevice.IsConnectable = isConnectable || connected;
						deviceWatcherDevice.IsConnected = connected;
					}
				}
			}
		}

		/// <summary>
		/// Removes device from device watcher discovered device list
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="deviceInfoUpdate"></param>
		private async void DeviceWatcher_DeviceRemoved(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
		{

			// Event receipt might still be in progress if we stopped the watcher so check the status
			if (IsWatcherStarted(sender))
			{
				Logger.Debug("Watcher_DeviceRemoved " + deviceInfoUpdate.Id);
				lock (discoveredDevicesLock)
				{
					// Removal matches on the watcher Id that DeviceAdded stored.
					listDiscoveredDevices.RemoveAll(x => x.Id == deviceInfoUpdate.Id);
				}
			}
		}

		/// <summary>
		/// Monitors paired devices
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="obj"></param>
		private async void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object obj)
		{
			// Only logged; the watcher keeps running after enumeration, and further changes still
			// arrive as Updated events.
			Logger.Debug("Watcher_EnumerationCompleted");
		}

		/// <summary>
		/// Restarts the watcher if it stopped while it is still wanted
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="obj"></param>
		private async void DeviceWatcher_Stopped(DeviceWatcher sender, object obj)
		{
			Logger.Debug($"Watcher_Stopped {sender?.Status}");

			// A stop requested through StopWatcher or ClearBluetooth has already cleared the flag,
			// so only an unrequested stop is restarted.
			if (!deviceWatcherWanted)
			{
				return;
			}

			try
			{
				// Give any radio state change time to land before judging why the watcher stopped
				await Task.Delay(1000);
				// With the radio off, BluetoothRadio_StateChanged restarts the watcher on the next
				// off-to-on transition, so no restart is attempted here.
				var bluetoothState = await GetBluetoothStateAsync();
				if (!bluetoothState)
				{
					Logger.Debug("DeviceWatcher stopped with the radio off, leaving it to the radio state change");
					return;
				}
				Logger.Info("DeviceWatcher stopped unexpectedly, restarting");
				// EnsureWatcherRunning recreates the watcher if it is aborted and otherwise starts
				// it.
				await EnsureWatcherRunning();
			}
			catch (Exception ex)
			{
				Logger.Error("DeviceWatcher_Stopped " + ex.Message);
			}
		}

		/// <summary>
		/// Get all the devices detected by the device watcher
		/// </summary>
		/// <returns></returns>
		public List<DeviceInfo> GetDeviceWatcherDevices()
		{
			lock (discoveredDevicesLock)
			{
				// Returns a copy, so callers can enumerate it while the watcher handlers keep
				// changing the list; the DeviceInfo objects themselves are shared.
				return listDiscoveredDevices.ToList();
			}
		}

		/// <summary>
		/// Returns the info for a discovered device
		/// </summary>
		/// <param name="advertisementDevice"></param>
		/// <returns></returns>
		private DeviceInfo GetDeviceInfo(AdvertisementDevice advertisementDevice)
		{
			DeviceInfo deviceInfo = null;
			if (advertisementDevice != null)
			{
				// Age in seconds of the last advertisement; heard at 10:00:00 and read at
				// 10:00:04.5, it gives 4.5.
				double secondsLastUpdated = (DateTimeOffset.Now - advertisementDevice.Timestamp).TotalSeconds;
				var cardNumber = Utils.FormatCardNumber(advertisementDevice.Name);
				deviceInfo = new DeviceInfo
				{
					Address = advertisementDevice.Address,
					Name = cardNumber,
					CommsType = GetCommsType(),
					SignalStrength = advertisementDevice.RawSignalStrengthInDBm.ToString(),
					IsAdvertising = true,
					IsConnectable = true,
					IsConnected = false,
					SecondsLastUpdated = secondsLastUpdated
				};
				deviceInfo.Count = advertisementDevice.Count;

				DeviceInfo pairedDevice;
				lock (pairedDevicesLock)
				{
					// Paired state comes only from the cached paired enumeration, so it stays
					// false for a card whose address is not in that cache.
					pairedDevice = listPairedDevices.FirstOrDefault(x => x.Address == advertisementDevice.Address);
				}
				if (pairedDevice != null)
				{
					deviceInfo.IsPaired = pairedDevice.IsPaired;
				}
			}
			return deviceInfo;
		}

		private string GetDeviceMacAddress(IReadOnlyDictionary<string, object> Properties)
		{
			object objAddress = null;
			string deviceMacAddress = "";
			if (Properties.ContainsKey(DeviceInformationProperties.DeviceAddress))
			{
				Properties.TryGetValue(DeviceInformationProperties.DeviceAddress, out objAddress);
				// The property holds the address as text; a missing property yields an empty
				// string.
				deviceMacAddress = Convert.ToString(objAddress);

			}
			return deviceMacAddress;
		}

		private ulong GetDeviceAddress(IReadOnlyDictionary<string, object> Properties)
		{
			var deviceMacAddress = GetDeviceMacAddress(Properties);
			ulong bluetoothAddress = 0;
			if (!string.IsNullOrEmpty(deviceMacAddress))
			{
				// For example, 00:1A:7D:DA:71:13 becomes 001A7DDA7113 and parses to
				// 0x001A7DDA7113; a missing address yields 0.
				deviceMacAddress = deviceMacAddress.Replace(":", "").ToUpper();
				bluetoothAddress = Convert.ToUInt64(deviceMacAddress, 16);
			}
			return bluetoothAddress;
		}

		/// <summary>
		/// An absent or null signal strength gives an empty string, which GetAvailableDevices later
		/// sorts last.
		/// </summary>
		private string GetSignalStrength(IReadOnlyDictionary<string, object> Properties)
		{
			object objSignalStrength = null;
			string signalStrength = "";
			if (Properties.ContainsKey(DeviceInformationProperties.SignalStrength))
			{
				Properties.TryGetValue(DeviceInformationProperties.SignalStrength, out objSignalStrength);
				signalStrength = Convert.ToString(objSignalStrength);
			}
			if (string.IsNullOrEmpty(signalStrength))
			{
				return "";
			}
			return signalStrength;
		}

		private bool GetIsConnected(IReadOnlyDictionary<string, object> Properties)
		{
			object objIsConnected = null;
			bool isConnected = false;
			if (Properties.ContainsKey(DeviceInformationProperties.IsConnected))
			{
				Properties.TryGetValue(DeviceInformationProperties.IsConnected, out objIsConnected);
				isConnected = Convert.ToBoolean(objIsConnected);
			}
			return isConnected;
		}

		private bool GetIsConnectable(IReadOnlyDictionary<string, object> Properties)
		{
			object objIsConnectable = null;
			bool isConnectable = false;
			if (Properties.ContainsKey(DeviceInformationProperties.IsConnectable))
			{
				Properties.TryGetValue(DeviceInformationProperties.IsConnectable, out objIsConnectable);
				isConnectable = Convert.ToBoolean(objIsConnectable);
			}
			return isConnectable;
		}

		/// <summary>
		/// Returns the info for a discovered device
		/// </summary>
		/// <param name="deviceInformation"></param>
		/// <returns></returns>
		private DeviceInfo GetDeviceInfo(DeviceInformation deviceInformation)
		{
			DeviceInfo deviceInfo = null;
			try
			{
				if (deviceInformation != null)
				{
					// Address and flags come from the property bag, and the advertising state from
					// listAdvertisementDevice; an exception anywhere gives null rather than a
					// partial entry.
					var bluetoothAddress = GetDeviceAddress(deviceInformation.Properties);
					var signalStrength = GetSignalStrength(deviceInformation.Properties);
					bool connected = GetIsConnected(deviceInformation.Properties);
					bool isConnectable = GetIsConnectable(deviceInformation.Properties);

					AdvertisementDevice advertisementDevice;
					lock (deviceInformationLock)
					{
						advertisementDevice = listAdvertisementDevice.FirstOrDefault(x => x.Address == bluetoothAddress);
					}

					DateTime now = DateTime.Now;
					// Stays 0 when the card has not been heard advertising.
					double secondsLastUpdated = 0;
					if (advertisementDevice != null)
					{
						secondsLastUpdated = (now - advertisementDevice.Timestamp).TotalSeconds;
					}
					var cardNumber = Utils.FormatCardNumber(deviceInformation.Name);
					// IsPaired requires the pairing to report paired and unable to pair again;
					// IsAdvertising and Count reflect whether the same address is in the
					// advertisement list.
					deviceInfo = new DeviceInfo
					{
						Id = deviceInformation.Id,
						Address = bluetoothAddress,
						Name = cardNumber,
						CommsType = GetCommsType(),
						SignalStrength = signalStrength,
						IsPaired = deviceInformation.Pairing.IsPaired && !deviceInformation.Pairing.CanPair,
						IsAdvertising = advertisementDevice != null,
						// Connectable covers the state we actually have - already connected over the link we hold
						IsConnectable = isConnectable || connected,
						IsConnected = connected,
						SecondsLastUpdated = secondsLastUpdated,
						Count = advertisementDevice != null ? advertisementDevice.Count : 0,
					};
				}
			}
			catch (Exception ex)
			{
				Logger.Error("GetDeviceInfo " + ex.Message);
			}

			return deviceInfo;
		}

		/// <summary>
		/// Returns the info for a discovered device, for a bluetooth LE device object
		/// </summary>
		/// <param name="bluetoothLEDevice"></param>
		/// <returns></returns>
		private DeviceInfo GetDeviceInfo(BluetoothLEDevice? bluetoothLEDevice)
		{
			// A null device passes null through and yields null; otherwise the address from the
			// device object replaces the one parsed from the properties.
			var deviceInfo = GetDeviceInfo(bluetoothLEDevice?.DeviceInformation);
			if (deviceInfo != null)
			{
				deviceInfo.Address = bluetoothLEDevice.BluetoothAddress;
			}

			return deviceInfo;
		}

		public async Task SendCommand(ulong deviceAddress, GattServiceEndpointType gattServiceEndpointType, byte[] buffer)
		{
			// Only sessions in the connected list are reachable; a missing card is logged, not
			// thrown.
			var device = GetDeviceFromAddress(deviceAddress);
			if (device != null)
			{
				await device.SendCommand(buffer, gattServiceEndpointType);
			}
			else
			{
				Logger.Error($"Device {deviceAddress} not found");
			}
		}

		/// <summary>
		/// Injects a command as if it had been received from the device - used to drive the
		/// player state machine without a controller connected
		/// </summary>
		public void SendMockCommand(ulong deviceAddress, byte[] buffer)
		{
			// The notification goes straight to DeviceNotification, bypassing
			// OnConnectedDeviceNotification, so a mock never triggers a drop; an unknown address
			// is ignored silently.
			var device = GetDeviceFromAddress(deviceAddress);
			if (device != null)
			{
				OnDeviceNotification(new NotificationArgs
				{
					NotificationType = NotificationType.CommandCharacteristicNotificationReceived,
					DeviceAddress = device.DeviceAddress,
					Data = buffer
				});
			}
		}

		public async Task SendStatus(ulong deviceAddress, byte[] buffer)
		{
			var device = GetDeviceFromAddress(deviceAddress);
			if (device != null)
			{
				await device.SendStatus(buffer);
			}
			else
			{
				Logger.Error($"Device {deviceAddress} not found");
			}
		}

		private void OnDeviceNotification(NotificationArgs e)
		{
			DeviceNotification?.Invoke(e);
		}

		/// <summary>
		/// Acts on the device rather than passing it through - a session that got stuck retries
		/// against a session the card is still running, so the only way out is to drop and
		/// connect again rather than wait on an exchange that has already failed
		/// </summary>
		private void OnConnectedDeviceNotification(NotificationArgs e)
		{
			// Stale means the status register said the card rebooted - drop now rather than
			// retry against a session that no longer exists

			if (e.NotificationType == NotificationType.ConnectionParametersStale || e.NotificationType == NotificationType.ConnectionIdle)
			{
				var deviceAddress = e.DeviceAddress;
				var reason = e.NotificationType == NotificationType.ConnectionParametersStale
					? "has been invalidated" : "has been idle";

				// The notification arrives on a thread that cannot usefully make the connection
				// calls back into the device without risking a deadlock
				Task.Run(() => DropDevice(deviceAddress, reason));
			}

			// The original notification is forwarded whether or not a drop was queued; DropDevice
			// raises its own Disconnected notification once its disconnect finishes.
			OnDeviceNotification(e);
		}

		private async Task DropDevice(ulong deviceAddress, string reason)
		{
			try
			{
				// DisconnectDeviceAsync notes the teardown, so the next connect to this card waits
				// for the link to drop; Disconnected is raised even when nothing was left to
				// disconnect.
				Logger.Info($"Device {deviceAddress:X12} {reason} - dropping it so it can be connected again");
				await DisconnectDeviceAsync(deviceAddress);
				OnDeviceNotification(new NotificationArgs
				{
					NotificationType = NotificationType.Disconnected,
					DeviceAddress = deviceAddress
				});
			}
			catch (Exception ex)
			{
				Logger.Error("DropDevice " + ex.Message);
			}
		}
		private async Task<bool> InitializeServiceAsync(ulong bluetoothAddress, int maxWaitTimeSeconds, CancellationToken cancellationToken, bool skipScan = false, bool reconnect = false, bool failOnSkipScan = false)
		{
			bool deviceFound = false;
			BluetoothLEDevice? device = null;
			DeviceInformation deviceInformation = null;

			// Non-positive waits fall back to 30 seconds.
			int defaultMaxWaitTimeSeconds = 30;
			if (maxWaitTimeSeconds <= 0)
			{
				maxWaitTimeSeconds = defaultMaxWaitTimeSeconds;
			}
			int tryCount = 0;
			int waitDelayMs = 500; // To allow device to connect
			// Tries are the wait divided by the half-second poll, so 30 seconds gives 60 scan
			// checks.
			double maxTries = maxWaitTimeSeconds / (waitDelayMs / 1000.0);

			if (bluetoothAddress > 0)
			{
				// With a known address the device object is opened first; when skipScan is set and
				// it opens, its DeviceInformation is used and the scan is skipped entirely.
				device = await BluetoothLEDevice.FromBluetoothAddressAsync(bluetoothAddress);
				if (skipScan && device != null)
				{
					// Already have it - just connect
					deviceInformation = device.DeviceInformation;
				}
			}

			// Unique per attempt, for example connect:001A7DDA7113:7, and used both as the scan
			// lease and as the suppression reason.
			var scanOwner = $"connect:{bluetoothAddress:X12}:{Interlocked.Increment(ref connectScanSequence)}";
			// Scans only when the device did not open directly, unless the caller asked to fail
			// rather than scan.
			if (deviceInformation == null && !(skipScan && failOnSkipScan))
			{
				await AcquireScan(scanOwner);

				while (deviceInformation == null && tryCount++ < maxTries && !cancellationToken.IsCancellationRequested)
				{
					var availableDevices = await GetAvailableDevices(false);
					// A card matches on an advertised name equal to the unpadded uppercase hex
					// address, or on the address itself; on a match the probe object is disposed
					// and the device is opened again.
					var availableDevice = availableDevices.FirstOrDefault(x => x.Name == bluetoothAddress.ToString("X") || x.Address == bluetoothAddress);

					if (availableDevice != null)
					{
						// Dispose the object we used to find it - this one also refreshes signal strength
						DisposeBluetoothLEDevice(device);
						device = await GetBluetoothLEDeviceFromAddress(bluetoothAddress);
						if (device != null)
						{
							deviceInformation = device.DeviceInformation;
						}
					}
					// The half-second delay runs on every pass, including the one that found the
					// device, before the loop condition ends it.
					Logger.Info("Waiting for device");
					await Task.Delay(waitDelayMs);
				}

				// The lease is released before connecting; the suppression that follows keeps the
				// scan off regardless of other leases.
				await ReleaseScan(scanOwner);
			}

			Logger.Info($"Connecting to {bluetoothAddress:X12} {DescribeAdvertisementHistory(bluetoothAddress)}");

			// Scanning stays off across the whole connection attempt - a card that has never
			// been bonded is excluded in the OS for one connection attempt after more than
			// three scans, and the OS only excludes while our scan is active
			await SuppressScan(scanOwner);

			try
			{
				if (deviceInformation != null)
				{
					// Never two Device objects for one address - a second one takes its OnConnected
					// subscriptions from the first, so one notification arrived twice and the command
					// ran twice against balances we have learned are not re-read per execution
					Device existingDevice;
					lock (connectedDevicesLock)
					{
						// A card already in the connecting list is left alone: the attempt logs
						// and returns false without touching it.
						existingDevice = listConnectingDevices.FirstOrDefault(x => x.DeviceAddress == bluetoothAddress);
					}

					if (existingDevice == null)
					{
						lock (connectedDevicesLock)
						{
							// Only the connected list is checked here; the lock is taken again
							// because the two lookups are separate steps.
							existingDevice = listConnectedDevices.FirstOrDefault(x => x.DeviceAddress == bluetoothAddress);
						}

						// GetDeviceInfo only reports what the watcher has seen - a device still holding
						// its encrypted link can be present, not silent and still serving this session.
						// Rebuilding the Gatt for it tears that session down, and on single-connection
						// transports the link cannot be recovered once lost.
						if (existingDevice is not null && existingDevice.SessionRejoinInProgress)
						{
							Logger.Info($"Device {bluetoothAddress:X12} is rejoining its session - leaving it in place rather than rebuilding it");
							DisposeBluetoothLEDevice(device);
							device = null;
							// Returning true inside the try leaves deviceFound false, so the
							// finally resumes the scan at once rather than after the settle delay;
							// the probe device is disposed because nothing will own it.
							return true;
						}

						if (existingDevice is not null && existingDevice.IsConnected() && !IsSilentOverSurvivingLink(existingDevice))
						{
							Logger.Info($"Device {bluetoothAddress:X12} is already connected - leaving it in place rather than rebuilding it");
							DisposeBluetoothLEDevice(device);
							device = null;
							return true;
						}

						// Any other existing device is torn down before a new session is built for the card
						if (existingDevice is not null)
						{
							// Silence is read before the disconnect, so it reflects the session
							// being ended.
							var wasSilentOverSurvivingLink = IsSilentOverSurvivingLink(existingDevice);
							if (await existingDevice.DisconnectAsync())
							{
								// Only a successful disconnect removes the session and records the
								// teardown; after a failed one the session stays in the lists, and
								// no second session is built beside it.
								RemoveDisconnectedDevice(existingDevice);
								NoteSessionTornDown(bluetoothAddress);
								if (wasSilentOverSurvivingLink)
								{
									NoteSuspectedStaleLink(bluetoothAddress);
								}
							}
							else
							{
								Logger.Info($"Device {bluetoothAddress:X12} could not be disconnected - leaving it in place rather than building a second session");
								DisposeBluetoothLEDevice(device);
								device = null;
								return false;
							}
						}

						// Connecting over a link that is about to drop gets it dropped underneath the
						// new session just established on it. It only needs a few seconds if what we
						// saw wasn't the whole story, so wait briefly and reopen - the long wait only
						// happens once a real teardown has been heard.
						var linkDropHeard = true;
						// With no recent teardown the link is taken as fresh and linkDropHeard
						// stays true, so the session is not marked as built over a surviving link.
						if (HasPendingLinkDrop(bluetoothAddress))
						{
							// The stale mark is consumed here whether or not it is still within 60
							// seconds; a recent mark picks the 20-second wait, otherwise the wait
							// is 8 seconds.
							var linkWasSuspectedStale = TakeSuspectedStaleLink(bluetoothAddress);
							// The probe object is disposed before the wait, and a new one is
							// opened after it.
							DisposeBluetoothLEDevice(device);
							device = null;

							linkDropHeard = await WaitForLinkDrop(bluetoothAddress,
								linkWasSuspectedStale ? LinkDropWaitSecondsStale : LinkDropWaitSeconds);
							if (!linkDropHeard && linkWasSuspectedStale)
							{
								// Still connected after the card's lease has been invalidated - the
								// link is inert, and connecting over it only restarts the exchange that
								// took it down. There is nothing for us to do until the card drops it itself
								Logger.Info($"Not connecting to {bluetoothAddress:X12} over a link already found stale, leaving it to drop");
								return false;
							}

							// A fresh object is opened after the wait; if the link stayed up
							// through the short wait, the new session is built over it and flagged
							// as such.
							device = await BluetoothLEDevice.FromBluetoothAddressAsync(bluetoothAddress);
							if (device is null)
							{
								Logger.Error($"Device {bluetoothAddress:X12} could not be reopened after waiting for its link to drop");
							}
						}

						var connectingDevice = new Device(Logger, serviceConfig) { bluetoothLEDevice = device, deviceInformation = deviceInformation };
						connectingDevice.DeviceNotification += OnConnectedDeviceNotification;
						// Records that the link did not drop before this session; when the session
						// later ends, IsSilentOverSurvivingLink combines this with
						// ReceivedFromDevice.
						connectingDevice.ConnectedOverSurvivingLink = !linkDropHeard;
						// quick way for multiple clicks on connect
						device = null;
						// Lock only around access of the lists, not the awaits around it
						lock (connectedDevicesLock)
						{
							// Checked again under the lock because another attempt could have
							// registered since the earlier lookups; a duplicate is only logged,
							// and the new session is still added.
							if ((listConnectingDevices.FirstOrDefault(x => x.DeviceAddress == bluetoothAddress)
									?? listConnectedDevices.FirstOrDefault(x => x.DeviceAddress == bluetoothAddress)) is not null)
							{
								Logger.Error($"A second connection is being built for {bluetoothAddress:X12} while one already exists - every notification from this card will arrive twice");
							}

							listConnectingDevices.Add(connectingDevice);
						}

						try
						{
							// One attempt and then one retry through the Device, both passing
							// reconnect; only success moves the session into the connected list.
							deviceFound = await connectingDevice.InitializeServiceAsync(true, reconnect);
							if (!deviceFound)
							{
								deviceFound = await connectingDevice.RetryInitializeService(false, reconnect);
							}

							if (deviceFound)
							{
								// Lock only around access of the lists, not the awaits around it
								lock (connectedDevicesLock)
								{
									listConnectedDevices.Add(connectingDevice);
								}
							}
							else
							{
								// Disconnect device so that OnConnected is not called
								connectingDevice.DeviceNotification -= OnConnectedDeviceNotification;
								// Unsubscribed first, so notifications from this teardown reach
								// neither the drop logic nor DeviceNotification.
								await connectingDevice.DisconnectAsync();
							}
						}
						finally
						{
							// Lock only around access of the lists, not the awaits around it
							lock (connectedDevicesLock)
							{
								// Runs even if initialisation throws, so a failed attempt never
								// leaves the card listed as connecting, which would block later
								// attempts.
								listConnectingDevices.Remove(connectingDevice);
							}
						}
					}
					else
					{
						Logger.Info("Skipping as already connecting");
					}
				}
				else
				{
					Logger.Error("Failed to connect to device");
				}
			}
			finally
			{
				// Success lifts the suppression after ConnectSettleMs in the background, and any
				// other outcome lifts it now; either way the attempt's own suppression is always
				// removed.
				if (deviceFound)
				{
					// give the new connection time to land before advertisements resume
					ResumeScanAfterSettle(scanOwner);
				}
				else
				{
					await ResumeScan(scanOwner);
				}
			}

			// Disposes only what was not handed over: device is null once it has been given to the
			// Device, and otherwise holds a probe or reopened object.
			DisposeBluetoothLEDevice(device);
			return deviceFound;
		}

		/// <summary>
		/// Dispose errors are logged at debug level and swallowed, so cleanup paths never throw.
		/// </summary>
		private void DisposeBluetoothLEDevice(BluetoothLEDevice? bluetoothLEDevice)
		{
			if (bluetoothLEDevice == null)
			{
				return;
			}
			try
			{
				bluetoothLEDevice.Dispose();
			}
			catch (Exception ex)
			{
				Logger.Debug("DisposeBluetoothLEDevice " + ex.Message);
			}
		}

		/// <summary>
		/// Get the BluetoothLE device object from the address
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		public async Task<BluetoothLEDevice?> GetBluetoothLEDeviceFromAddress(ulong address)
		{
			BluetoothLEDevice? bluetoothLEDevice = null;
			try
			{
				Logger.Info($"GetDeviceFromAddress {address}");
				// Errors are logged and yield null, so callers treat them like an unknown address.
				bluetoothLEDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(address);
			}
			catch (Exception ex)
			{
				Logger.Error($"GetDeviceFromAddress {ex}");
			}
			return bluetoothLEDevice;
		}

		/// <summary>
		/// Get all the discovered BT devices that expose the Service specified 
		/// </summary>
		/// <returns></returns>
		public async Task<List<DeviceInfo>> GetDevicesForServiceUUID()
		{
			// Enumerates service-level endpoints exposing the comms service UUID rather than
			// devices, so one card can appear once per matching service; each service is opened to
			// log its characteristics.
			var devices = await DeviceInformation.FindAllAsync(GattDeviceService.GetDeviceSelectorFromUuid(GattGUID.GarranorCommsService), GetPropertiesToRetrieve);
			var deviceInfoCollection = new List<DeviceInfo>();
			foreach (DeviceInformation deviceInformation in devices)
			{
				var deviceInfo = GetDeviceInfo(deviceInformation);
				if (deviceInfo == null)
				{
					continue;
				}
				deviceInfoCollection.Add(deviceInfo);
				using var gattDeviceService = await GattDeviceService.FromIdAsync(deviceInformation.Id);
				if (gattDeviceService != null)
				{
					var characteristicsResult = await gattDeviceService.GetCharacteristicsAsync();
					foreach (var item in characteristicsResult.Characteristics)
					{
						Logger.Debug($"Characteristic {Convert.ToString(item.Uuid)} properties: {item.CharacteristicProperties}");
					}
				}
			}
			return deviceInfoCollection;
		}

		/// <summary>
		/// Discover devices nearby
		/// </summary>
		/// <param name="showPairedDevices"></param>
		/// <returns></returns>
		public async Task<List<DeviceInfo>> GetAvailableDevices(bool showPairedDevices)
		{
			// The paired refresh is cached for five seconds, so a tight poll does not enumerate
			// every time.
			if (showPairedDevices)
			{
				await GetPairedDevices();
			}

			var deviceCollection = new List<DeviceInfo>();
			List<AdvertisementDevice> advertisementDevicesSnapshot;
			lock (deviceInformationLock)
			{
				// Works from a snapshot, so the Received handler can keep updating the list while
				// the entries are built.
				advertisementDevicesSnapshot = listAdvertisementDevice.ToList();
			}

			foreach (var advertisementDevice in advertisementDevicesSnapshot)
			{
				var deviceInfo = GetDeviceInfo(advertisementDevice);
				deviceCollection.Add(deviceInfo);
			}

			// Paired cards not heard advertising are added from the cache with IsAdvertising
			// false; a card heard advertising keeps only its advertisement entry.
			if (showPairedDevices)
			{
				// A paired device that has advertised since the refresh already has its entry from the advertisement

				foreach (var pairedDeviceInfo in GetPairedDevicesSnapshot())
				{
					var matchingAdvertisement = advertisementDevicesSnapshot.FirstOrDefault(x => x.Address == pairedDeviceInfo.Address);
					if (matchingAdvertisement == null)
					{
						deviceCollection.Add(pairedDeviceInfo);
					}
				}
			}

			// Each live session then either marks its existing entry connected and connectable or,
			// if it has no entry, is appended.
			var connectedDeviceInfoCollection = GetConnectedDevicesInfo();

			foreach (var connectedDeviceInfo in connectedDeviceInfoCollection)
			{

				var matchingAdvertisement = deviceCollection
									.FirstOrDefault(x => x.Address == connectedDeviceInfo.Address);

				if (matchingAdvertisement == null)
				{
					deviceCollection.Add(connectedDeviceInfo);
					continue;
				}
				matchingAdvertisement.IsConnected = true;
				matchingAdvertisement.IsConnectable = true;
			}

			// Sorted strongest first; entries with an empty or non-numeric signal strength sort
			// last, so -45 and -70 come before a paired card with no reading.
			deviceCollection = deviceCollection.OrderByDescending(x =>
			{
				return int.TryParse(x.SignalStrength, out var rssi) ? rssi : int.MinValue;
			}).ToList();

			return deviceCollection;
		}

		private List<DeviceInfo> GetConnectedDevicesInfo()
		{
			List<Device> connectedDevicesSnapshot;
			lock (connectedDevicesLock)
			{
				connectedDevicesSnapshot = listConnectedDevices.ToList();
			}

			var connectedDevices = new List<DeviceInfo>();
			foreach (var device in connectedDevicesSnapshot)
			{
				var deviceAddress = device.DeviceAddress;
				// A session with address 0, or one not reporting connected, is skipped; the info
				// is rebuilt from the session's DeviceInformation and its flags are forced to
				// connected.
				if (deviceAddress != 0 && device.IsConnected())
				{
					var deviceInfo = GetDeviceInfo(device.deviceInformation);
					if (deviceInfo != null)
					{
						deviceInfo.Address = deviceAddress;
						deviceInfo.CommsType = GetCommsType();
						deviceInfo.IsConnected = true;
						deviceInfo.IsConnectable = true;
						connectedDevices.Add(deviceInfo);
					}
				}
			}
			return connectedDevices;
		}

		/// <summary>
		/// Get paired device info
		/// </summary>
		/// <returns></returns>
		public async Task<List<DeviceInfo>> GetPairedDevices()
		{
			// Checked before the gate so fresh reads never wait, and again after it because a
			// caller ahead may have just refreshed.
			if (IsPairedDevicesCacheFresh())
			{
				return GetPairedDevicesSnapshot();
			}

			// One discovery at a time - this is called from the scanner as well as from the connect path
			await pairedDevicesRefreshGate.WaitAsync();
			try
			{
				// Another caller may have refreshed while this one was waiting
				if (IsPairedDevicesCacheFresh())
				{
					return GetPairedDevicesSnapshot();
				}

				// FindAllAsync gives a one-off list, not a watcher; entries are kept only if their
				// address, formatted as twelve hex digits, starts with the vendor prefix.
				var devices = await DeviceInformation.FindAllAsync(BluetoothLEDevice.GetDeviceSelectorFromPairingState(true), GetPropertiesToRetrieve);
				var refreshedPairedDevices = new List<DeviceInfo>();
				devices?.ToList().ForEach(x =>
				{
					var deviceInfo = GetDeviceInfo(x);
					if (deviceInfo != null)
					{
						if (deviceInfo.Address.ToString("X12").StartsWith(GattGUID.VendorOIU))
						{
							refreshedPairedDevices.Add(deviceInfo);
						}
					}
				});

				lock (pairedDevicesLock)
				{
					// The list and the timestamp change together under the lock, so a freshness
					// check never pairs a new time with an old list.
					listPairedDevices = refreshedPairedDevices;
					pairedDevicesLastRefresh = DateTime.UtcNow;
				}
			}
			finally
			{
				pairedDevicesRefreshGate.Release();
			}
			return GetPairedDevicesSnapshot();
		}

		private bool IsPairedDevicesCacheFresh()
		{
			lock (pairedDevicesLock)
			{
				// UTC age compared with five seconds: refreshed 3.2 s ago is fresh, and 5.0 s ago
				// is stale.
				var age = (DateTime.UtcNow - pairedDevicesLastRefresh).TotalSeconds;
				return (age < PairedDevicesCacheSeconds);
			}
		}

		private List<DeviceInfo> GetPairedDevicesSnapshot()
		{
			lock (pairedDevicesLock)
			{
				return listPairedDevices.ToList();
			}
		}

		/// <summary>
		/// Forces the next paired device query to enumerate again
		/// </summary>
		private void InvalidatePairedDevices()
		{
			lock (pairedDevicesLock)
			{
				// MinValue makes the age enormous, so the next GetPairedDevices enumerates.
				pairedDevicesLastRefresh = DateTime.MinValue;
			}
		}

		/// <summary>
		/// A broadcast does not mean the device is an associated device. A com service guid UUID broadcast might mean the device is available for pairing, though this is not reliable
		/// </summary>
		/// <returns></returns>
		private async Task<bool> StartAdvertisementWatcher()
		{
			var scanStarted = false;
			// Creating on demand also recreates the watcher and its timer after
			// ClearAdvertisementWatcher.
			if (advertisementWatcher == null)
			{
				await InitAdvertisementWatcher();
			}

			if (advertisementWatcher != null)
			{
				// Stop first - starting a watcher already running fails, so a failed start was a watcher that
				// looked off to this check while running, never restarted, and discarded everything it found

				StopAdvertisementWatcher();

				// Never start while it is still settling from a caller that returned while it was stopping

				var waitUntilSeconds = 2;
				var tryCount = 0;
				var waitDelayMs = 500; // To allow watcher to settle
				// Two seconds at 500 ms gives at most four polls while the watcher is still
				// Started or Stopping; after that it tries to start anyway.
				double maxSettleTries = waitUntilSeconds / (waitDelayMs / 1000.0);
				while ((advertisementWatcher.Status == BluetoothLEAdvertisementWatcherStatus.Started ||
							advertisementWatcher.Status == BluetoothLEAdvertisementWatcherStatus.Stopping) && tryCount++ < maxSettleTries)
				{
					Logger.Info($"advertisementWatcher.Status {advertisementWatcher.Status}");
					await Task.Delay(waitDelayMs);
				}
				tryCount = 0;
				// Up to four Start attempts, half a second apart; each throw is logged and
				// retried, and if the last one fails scanStarted stays false.
				while (!scanStarted && tryCount++ < maxSettleTries)
				{
					try
					{
						advertisementWatcher.Start();
						scanStarted = true;
					}
					catch (Exception ex)
					{
						Logger.Debug($"AdvertisementWatcher_Started tryCount {tryCount} of {maxSettleTries} Exception {ex.Message}");
						await Task.Delay(waitDelayMs);
					}
				}

				if (scanStarted)
				{
					// Nothing was listening while it was off, so none of that time is missed discoveries
					ForgiveScanOffPeriod();
				}

				// The aging timer is restarted whether or not the start succeeded, so entries keep
				// aging after a failed start.
				advertisementWatcherTimer.Stop();
				advertisementWatcherTimer.Start();
				// Seconds our own scan had the radio - the rest is downtime, and knowing it stops
				// nothing looks healthy (a link idle past its timeout) from being misread as degradation
				if (scanStarted && scanOnSince == DateTime.MinValue)
				{
					scanOnSince = DateTime.Now;
				}
			}

			// Not awaited: it only warms the paired cache for later GetAvailableDevices calls, and
			// the gate inside keeps it from overlapping another refresh.
			GetPairedDevices();
			return scanStarted;
		}

		private void StopAdvertisementWatcher()
		{
			if (advertisementWatcher != null)
			{
				// Only a Started watcher is stopped; one already Stopping or Stopped is left
				// alone, but the timer and the counters below are still handled.
				if (advertisementWatcher.Status == BluetoothLEAdvertisementWatcherStatus.Started)
				{
					try
					{
						advertisementWatcher.Stop();
					}
					catch (Exception ex)
					{
						Logger.Error("AdvertisementWatcher_Stopped Exception " + ex.Message);
					}
				}
				// The devices list is maintained by the aging timer, which keeps running over a scan off period - stopping it here drops everything we had found
				advertisementWatcherTimer?.Stop();

				// Closes the running interval into scanOnElapsed and records the stop time for
				// ForgiveScanOffPeriod; the MinValue check keeps one interval from being counted
				// twice.
				if (scanOnSince != DateTime.MinValue)
				{
					scanOnElapsed += DateTime.Now - scanOnSince;
					scanOnSince = DateTime.MinValue;
					advertisementScanStoppedAt = DateTime.Now;
				}
			}
		}

		/// <summary>
		/// Moves discovered devices' timestamps past a scan off period, so the time the scan was off does not age them
		/// </summary>
		private void ForgiveScanOffPeriod()
		{
			// Only a recorded stop can be forgiven; the stop time is consumed, so one off period
			// is added only once.
			if (advertisementScanStoppedAt == DateTime.MinValue)
			{
				return;
			}

			// A card last heard 10 s before a 40 s stop has its timestamp moved 40 s later, so it
			// is again 10 s old at restart and survives the 30-second aging.
			var scanRestartedAt = DateTime.Now;
			var scanOffElapsed = scanRestartedAt - advertisementScanStoppedAt;
			advertisementScanStoppedAt = DateTime.MinValue;
			if (scanOffElapsed <= TimeSpan.Zero)
			{
				return;
			}

			lock (deviceInformationLock)
			{
				foreach (var device in listAdvertisementDevice)
				{
					// A timestamp is never moved past the moment the scan restarted
					var shiftedTimestamp = device.Timestamp.Add(scanOffElapsed);
					device.Timestamp = shiftedTimestamp > scanRestartedAt ? scanRestartedAt : shiftedTimestamp;
				}
			}
			Logger.Debug($"Scan was off for {scanOffElapsed.TotalSeconds:F0}s, discovered devices not aged over it");
		}

		private void LogScanMetrics()
		{
			var now = DateTime.Now;
			var windowLength = now - scanMetricsWindowStart;
			var scanOnLength = scanOnElapsed;
			// A running scan contributes its time up to now, and scanOnSince is moved to now so
			// the next window counts only from here.
			if (scanOnSince != DateTime.MinValue)
			{
				// Mid revolution - count what it has run up to now
				scanOnLength += now - scanOnSince;
				scanOnSince = now;
			}
			// The counters are swapped to zero atomically, since the Received handler keeps
			// incrementing them from another thread.
			var received = Interlocked.Exchange(ref advertisementsReceived, 0);
			var matched = Interlocked.Exchange(ref advertisementsMatched, 0);
			scanMetricsWindowStart = now;
			scanOnElapsed = TimeSpan.Zero;

			if (windowLength.TotalSeconds <= 0)
			{
				return;
			}

			var scanOnSeconds = scanOnLength.TotalSeconds;
			// Rates are per second of scanning, not of wall time: 900 advertisements over 45 s of
			// scanning in a 60 s window is 20/s at 75% duty.
			var receivedPerSecond = scanOnSeconds > 0 ? received / scanOnSeconds : 0;
			var matchedPerSecond = scanOnSeconds > 0 ? matched / scanOnSeconds : 0;
			var duty = scanOnSeconds / windowLength.TotalSeconds * 100;
			Logger.Debug($"Scan metrics over {windowLength.TotalSeconds:F0}s: scanning {duty:F0}% ({scanOnSeconds:F0}s), advertisements {received} ({receivedPerSecond:F1}/s scanning), ours {matched} ({matchedPerSecond:F1}/s scanning)");
			NoteScanHeard(received, scanOnSeconds);
		}

		/// <summary>
		/// Rebuilds the watcher if it has stopped receiving - stopping fails a discovery that would
		/// have worked, and a watcher that stays stopped loses a reconnect at the first scan
		/// </summary>
		private void NoteScanHeard(long received, double scanOnSeconds)
		{
			// Any advertisement in the window, from any device, counts as hearing.
			if (received > 0)
			{
				deafScanSeconds = 0;
				return;
			}

			deafScanSeconds += scanOnSeconds;
			if (deafScanSeconds < DeafScanSecondsBeforeRestart)
			{
				if (deafScanSeconds >= DeafScanSecondsBeforeWarning)
				{
					Logger.Info($"Heard no advertisements at all over {deafScanSeconds:F0}s of scanning - the watcher may have stopped delivering, rebuilding it at {DeafScanSecondsBeforeRestart:F0}s");
				}
				return;
			}

			Logger.Error($"Heard no advertisements at all over {deafScanSeconds:F0}s of scanning - taking the watcher as deaf and rebuilding it");
			deafScanSeconds = 0;
			// Runs on the thread pool so the timer callback returns at once; the counter was reset
			// first, so the next rebuild needs another full 90 seconds of silence.
			Task.Run(() => RestartScan("heard nothing"));
		}

		public async Task RestartScan(string reason)
		{
			Logger.Info($"Rebuilding the advertisement watcher ({reason})");
			await RebuildAdvertisementWatcher();
		}

		/// <summary>
		/// Rebuild the watcher object - one whose Received and Stopped events have gone silent
		/// while it still reports running is not recovered by stopping and starting it
		/// </summary>
		private async Task RebuildAdvertisementWatcher()
		{
			try
			{
				// The gate is released before ApplyScanState, which takes the same non-reentrant
				// SemaphoreSlim itself and would otherwise wait forever.
				await scanApplyGate.WaitAsync();
				try
				{
					ClearAdvertisementWatcher();
				}
				finally
				{
					scanApplyGate.Release();
				}

				// The wanted watchers left with the old object, so the new one is built now
				await ApplyScanState(forceRestart: true);
			}
			catch (Exception ex)
			{
				Logger.Error("RebuildAdvertisementWatcher " + ex.Message);
			}
		}

		/// <summary>
		/// Remove the watcher object and everything attached to it - the inverse of InitAdvertisementWatcher
		/// </summary>
		private void ClearAdvertisementWatcher()
		{
			if (advertisementWatcher == null)
			{
				return;
			}

			// Handlers are detached before stopping, so the old watcher's Stopped event and any
			// late advertisements no longer reach this instance.
			advertisementWatcher.Received -= AdvertisementWatcher_Received;
			advertisementWatcher.Stopped -= AdvertisementWatcher_Stopped;
			StopAdvertisementWatcher();

			// With the watcher null, the next start runs InitAdvertisementWatcher, which builds a
			// new watcher and a new timer.
			advertisementWatcher = null;
			if (advertisementWatcherTimer != null)
			{
				try
				{
					advertisementWatcherTimer.Stop();
					advertisementWatcherTimer.Elapsed -= AdvertisementWatcherTimer_Elapsed;
					advertisementWatcherTimer.Dispose();
				}
				catch (Exception ex)
				{
					Logger.Debug("ClearAdvertisementWatcher timer " + ex.Message);
				}
				advertisementWatcherTimer = null;
			}
		}

		private void AdvertisementWatcher_Received(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
		{
			// Event raised when a Bluetooth LE device is detected

			try
			{
				var bluetoothAddress = args.BluetoothAddress;
				Interlocked.Increment(ref advertisementsReceived);
				// Addresses are compared by their top bits against VendorOuiPrefix; every
				// advertisement counts as received, but only vendor ones count as matched.
				if (bluetoothAddress > 0 && (bluetoothAddress >> VendorOuiShift) == VendorOuiPrefix)
				{
					// Readings of -127 dBm or lower are dropped before being counted as matched.
					if (args.RawSignalStrengthInDBm > -127)
					{
						Interlocked.Increment(ref advertisementsMatched);
						// The local name is cleaned by StringHelper before it is compared and
						// stored.
						var deviceName = StringHelper.GetCleanString(args.Advertisement.LocalName);
						lock (deviceInformationLock)
						{
							var bluetoothAdvertisement = listAdvertisementDevice.FirstOrDefault(x => x.Address == bluetoothAddress);
							if (bluetoothAdvertisement == null)
							{
								// A new entry takes the advertisement's own timestamp with a count
								// of 1, while updates below use the local clock.
								var newAd = new AdvertisementDevice
								{
									Name = deviceName,
									Address = bluetoothAddress,
									RawSignalStrengthInDBm = args.RawSignalStrengthInDBm,
									Timestamp = args.Timestamp,
									Count = 1
								};
								listAdvertisementDevice.Add(newAd);
								Logger.Debug($"AdvertisementWatcher_Received {deviceName} {args.RawSignalStrengthInDBm}dB");
							}
							else
							{
								// An empty name in a later advertisement never overwrites a known
								// one.
								if (!string.IsNullOrEmpty(deviceName) && bluetoothAdvertisement.Name != deviceName)
								{
									// The name is set in firmware and the firmware restarts - a card that comes back carrying a different card number is not the card the saved address is for, so its own connection can only find that it is no longer bound
									Logger.Debug($"AdvertisementWatcher_Received name changed {bluetoothAdvertisement.Name} -> {deviceName} {bluetoothAddress:X12}");
									bluetoothAdvertisement.Name = deviceName;
								}
								bluetoothAdvertisement.RawSignalStrengthInDBm = args.RawSignalStrengthInDBm;
								// Refreshing the timestamp is what keeps the entry alive against
								// the 30-second aging.
								bluetoothAdvertisement.Timestamp = DateTime.Now;
								bluetoothAdvertisement.Count++;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Debug($"AdvertisementWatcher_Received Exception - {ex.Message}");
				Logger.Debug(ex.ToString());
			}
		}

		private void AdvertisementWatcher_Stopped(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementWatcherStoppedEventArgs args)
		{
			// Only abnormal stops are logged; nothing is restarted here, and recovery is left to
			// the deaf-scan check.
			if (args.Error != BluetoothError.Success)
			{
				Logger.Debug($"AdvertisementWatcher_Stopped Error {args.Error}");
			}
		}

		/// <summary>
		/// Periodically remove advertisement devices that may have gone older than the last received time
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AdvertisementWatcherTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			var now = DateTime.Now;
			var secondsSinceLastAdvertisement = 30;
			try
			{
				lock (deviceInformationLock)
				{
					// Entries not heard for more than 30 seconds are removed on every tick: one
					// last heard at 10:00:00 survives until 10:00:30 and is gone after that.
					listAdvertisementDevice.RemoveAll(x => x.Timestamp.AddSeconds(secondsSinceLastAdvertisement) < now);
				}
				if ((now - scanMetricsWindowStart).TotalSeconds >= ScanMetricsWindowSeconds)
				{
					LogScanMetrics();
				}
			}
			catch (Exception ex)
			{
				Logger.Error("AdvertisementWatcherTimer_Elapsed " + ex.Message);
			}
		}

		/// <summary>
		/// Starts the paired device watcher and keeps it wanted
		/// </summary>
		/// <param name="clear">Clear the devices it has already discovered</param>
		public async Task StartWatcher(bool clear = false)
		{
			Logger.Debug("StartWatcher");
			// The wanted flag is set before starting, so from now on the Stopped and radio
			// handlers will restart the watcher.
			deviceWatcherWanted = true;

			if (clear)
			{
				lock (discoveredDevicesLock)
				{
					// Clearing assigns a new list rather than emptying the old one, so copies
					// already handed out are unaffected.
					listDiscoveredDevices = new List<DeviceInfo>();
				}
			}

			await EnsureWatcherRunning();
		}

		/// <summary>
		/// Brings a wanted device watcher up and keeps it up - a watcher is started while the
		/// radio is still routing and abort, which produced a watcher that never discovered anything
		/// </summary>
		private async Task EnsureWatcherRunning()
		{
			await watcherApplyGate.WaitAsync();
			try
			{
				// Checked under the gate, so a StopWatcher that ran while this call was waiting
				// wins.
				if (!deviceWatcherWanted)
				{
					return;
				}

				if (DeviceWatcher != null && DeviceWatcher.Status == DeviceWatcherStatus.Aborted)
				{
					// An aborted watcher stays aborted - recreate it rather than burn retries on it
					Logger.Info("DeviceWatcher aborted, recreating");
					ClearDeviceWatcher();
				}

				if (DeviceWatcher == null)
				{
					await InitDeviceWatcher();
				}

				if (DeviceWatcher == null)
				{
					Logger.Error("DeviceWatcher unavailable - paired devices will not connect automatically");
					return;
				}

				// A Stopping watcher is left alone; its Stopped event brings the next attempt back
				// through EnsureWatcherRunning.
				if (!IsWatcherStarted(DeviceWatcher) && DeviceWatcher.Status != DeviceWatcherStatus.Stopping)
				{
					try
					{
						DeviceWatcher.Start();
						Logger.Debug($"DeviceWatcher {DeviceWatcher.Status}");
					}
					catch (Exception ex)
					{
						Logger.Error("DeviceWatcher Start " + ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("EnsureWatcherRunning " + ex.Message);
			}
			finally
			{
				watcherApplyGate.Release();
			}
		}

		public void StopWatcher()
		{
			Logger.Debug("StopWatcher");
			// Clearing the flag first makes the Stopped handler ignore this stop; the watcher
			// object and its handlers are kept for a later StartWatcher.
			deviceWatcherWanted = false;
			// Event receipt might still be in progress if we stopped the watcher so check the status
			if (IsWatcherStarted(DeviceWatcher))
			{
				DeviceWatcher.Stop();
			}
		}

		/// <summary>
		/// Connect to the device with the address via the coordinator - two callers for one device
		/// queue per device rather than racing to build separate sessions
		/// </summary>
		/// <param name="deviceAddress">Bluetooth address of device</param>
		/// <param name="maxWaitTimeSeconds">Max time to wait until connection success</param>
		public async Task<bool> ConnectToDevice(ulong deviceAddress, int maxWaitTimeSeconds, bool reconnect, CancellationToken cancellationToken, bool failOnSkipScan = false)
		{
			// Always passes skipScan, so the card is opened directly and is scanned for only when
			// that fails and failOnSkipScan is false.
			return await connectionCoordinator.RunAsync(
				deviceAddress,
				DeviceOperationKind.Connect,
				token => InitializeServiceAsync(deviceAddress, maxWaitTimeSeconds, token, skipScan: true, reconnect, failOnSkipScan),
				cancellationToken);
		}

		/// <summary>
		/// Lets the UI wait until connectAsync is done
		/// </summary>
		/// <param name="deviceAddress"></param>
		/// <returns></returns>
		public bool IsDeviceConnecting(ulong deviceAddress)
		{
			bool isConnecting = false;
			try
			{
				lock (connectedDevicesLock)
				{
					// Matches the name against the unpadded hex address, or the address itself,
					// the same test GetDevicesToDisconnect uses.
					isConnecting = listConnectingDevices.FirstOrDefault(x => x.DeviceName == deviceAddress.ToString("X") || x.DeviceAddress == deviceAddress) != null;
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}

			return isConnecting;
		}

		public async Task<bool> IsDeviceConnected(ulong deviceAddress)
		{
			var isConnected = false;
			try
			{
				// Opens a fresh device object, reads its connection status and disposes it; any
				// error yields false, so when WaitForLinkDrop polls this, an error reads as a
				// dropped link.
				var device = await BluetoothLEDevice.FromBluetoothAddressAsync(deviceAddress);
				if (device != null)
				{
					isConnected = device.ConnectionStatus == BluetoothConnectionStatus.Connected;

					device.Dispose();
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}

			return isConnected;
		}

		public async Task<DeviceInfo> GetConnectedDeviceInfo(ulong bluetoothAddress)
		{
			DeviceInfo deviceInfo = null;
			try
			{
				var device = await BluetoothLEDevice.FromBluetoothAddressAsync(bluetoothAddress);

				if (device != null)
				{
					// The temporary object is disposed right after the info has been copied out of
					// it.
					deviceInfo = GetDeviceInfo(device);
					device.Dispose();
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}

			return deviceInfo;

		}

		public bool DisconnectDevice(ulong deviceAddress)
		{
			// Follows the same rules as DisconnectDeviceAsync, but calls the synchronous
			// Disconnect.
			var disconnected = false;
			// A card whose discovery was missed sits in the connecting list with no link behind it -
			// freeing it here is what lets the next connect attempt restart discovery for it
			var wasSilentOverSurvivingLink = false;
			foreach (var selectedDevice in GetDevicesToDisconnect(deviceAddress))
			{
				// Silence is gathered over every matching session before that session is
				// disconnected.
				wasSilentOverSurvivingLink |= IsSilentOverSurvivingLink(selectedDevice);
				if (selectedDevice.Disconnect())
				{
					RemoveDisconnectedDevice(selectedDevice);
					disconnected = true;
				}
			}
			// The teardown is noted only when at least one session actually disconnected, so a
			// later connect waits for the link only after a real teardown.
			if (disconnected)
			{
				NoteSessionTornDown(deviceAddress);
				if (wasSilentOverSurvivingLink)
				{
					NoteSuspectedStaleLink(deviceAddress);
				}
			}

			if (deviceAddress > 0 && !disconnected)
			{
				Logger.Info("Device " + deviceAddress.ToString("X") + " already disconnected");
			}
			return disconnected;
		}

		public async Task<bool> DisconnectDeviceAsync(ulong deviceAddress)
		{
			var disconnected = false;
			// A device that raised no notification for this session missed this connect's discovery
			var wasSilentOverSurvivingLink = false;
			foreach (var selectedDevice in GetDevicesToDisconnect(deviceAddress))
			{
				wasSilentOverSurvivingLink |= IsSilentOverSurvivingLink(selectedDevice);
				if (await selectedDevice.DisconnectAsync())
				{
					RemoveDisconnectedDevice(selectedDevice);
					disconnected = true;
				}
			}
			if (disconnected)
			{
				NoteSessionTornDown(deviceAddress);
				if (wasSilentOverSurvivingLink)
				{
					NoteSuspectedStaleLink(deviceAddress);
				}
			}

			if (deviceAddress > 0 && !disconnected)
			{
				Logger.Info("Device " + deviceAddress.ToString("X") + " already disconnected");
			}
			return disconnected;
		}

		private List<Device> GetDevicesToDisconnect(ulong deviceAddress)
		{
			var devicesToDisconnect = new List<Device>();
			// Address 0 yields an empty list; otherwise the connected session and any connecting
			// one are collected, and the second is skipped when it is the same object.
			if (deviceAddress > 0)
			{
				Logger.Info($"DisconnectDevice {deviceAddress} {deviceAddress.ToString("X")}");
				var device = GetDeviceFromAddress(deviceAddress);
				if (device != null)
				{
					devicesToDisconnect.Add(device);
				}

				lock (connectedDevicesLock)
				{
					device = listConnectingDevices.Where(x => x.DeviceName == deviceAddress.ToString("X") || x.DeviceAddress == deviceAddress).FirstOrDefault();
				}
				if (device != null && !devicesToDisconnect.Contains(device))
				{
					devicesToDisconnect.Add(device);
				}
			}
			return devicesToDisconnect;
		}

		private void RemoveDisconnectedDevice(Device device)
		{
			lock (connectedDevicesLock)
			{
				// Removed from both lists because the session may be in either one, for example
				// during a connect that is still running.
				listConnectedDevices.Remove(device);
				listConnectingDevices.Remove(device);
			}
		}

		/// <summary>
		/// Bonds are cleared in the registry before the service is unregistered, so connecting
		/// while the driver is still unwinding the link it dropped fails as unbonded
		/// Remembering the drop lets the connect wait for the driver rather than racing it
		/// </summary>
		private void NoteSessionTornDown(ulong deviceAddress)
		{
			if (deviceAddress > 0)
			{
				// A later teardown overwrites the earlier time, so the 60-second window counts
				// from the newest.
				pendingLinkDrop[deviceAddress] = DateTime.Now;
			}
		}

		/// <summary>
		/// The device went silent over a link that did not change underneath it - it is connectable
		/// again but refusing connections on it, and only tearing that link down and connecting on a
		/// new one gets anywhere with it
		/// </summary>
		private bool IsSilentOverSurvivingLink(Device device)
		{
			// True only for a session that was built over a link that did not drop and then never
			// received anything from the card.
			return device != null && device.ConnectedOverSurvivingLink && !device.ReceivedFromDevice;
		}

		private void NoteSuspectedStaleLink(ulong deviceAddress)
		{
			if (deviceAddress > 0)
			{
				Logger.Info($"Connection to {deviceAddress:X12} over a link that had not dropped received nothing - treating that link as stale");
				suspectedStaleLink[deviceAddress] = DateTime.Now;
			}
		}

		private bool TakeSuspectedStaleLink(ulong deviceAddress)
		{
			// The mark is removed on every read; an expired one, older than 60 seconds, still
			// reads false.
			if (!suspectedStaleLink.TryRemove(deviceAddress, out var flaggedAt))
			{
				return false;
			}
			return (DateTime.Now - flaggedAt).TotalSeconds <= LinkDropPendingSeconds;
		}

		private bool HasPendingLinkDrop(ulong deviceAddress)
		{
			// Read without removing, so WaitForLinkDrop can take the same entry; a teardown 45 s
			// ago counts, and one 61 s ago does not.
			if (!pendingLinkDrop.TryGetValue(deviceAddress, out var tornDownAt))
			{
				return false;
			}
			return (DateTime.Now - tornDownAt).TotalSeconds <= LinkDropPendingSeconds;
		}

		/// <summary>
		/// Waits for the driver to drop a link already torn down - with no wait of our own it stays
		/// open and the learning happens with nothing in flight
		/// Not a fixed wait: the link drops when the card's connection parameters fall away
		/// </summary>
		private async Task<bool> WaitForLinkDrop(ulong deviceAddress, int waitSeconds)
		{
			// Returns true, as if the link had dropped, when there is no teardown on record or the
			// record is older than 60 seconds.
			if (!pendingLinkDrop.TryRemove(deviceAddress, out var tornDownAt))
			{
				return true;
			}

			var age = (DateTime.Now - tornDownAt).TotalSeconds;
			if (age > LinkDropPendingSeconds)
			{
				// Too old to be this drop - a long established link is still up
				return true;
			}

			try
			{
				// Polls every second for the 20-second wait and every half second for the 8-second
				// one.
				var waitStart = DateTime.Now;
				// For a rejoin, wait for the negotiation that confirms rather than a fixed drop
				// The driver leaves the link up until the session resumes - give every poll time to land or a quiet poll restarts the clock
				var pollMs = waitSeconds > LinkDropWaitSeconds ? 1000 : 500;
				while (true)
				{
					if (!await IsDeviceConnected(deviceAddress))
					{
						Logger.Debug($"Link for {deviceAddress:X12} dropped after {(DateTime.Now - waitStart).TotalSeconds:F1}s, connecting on a new one");
						return true;
					}

					// A timeout returns false, which marks the new session as built over a
					// surviving link; a drop seen on any poll returns true.
					if ((DateTime.Now - waitStart).TotalSeconds >= waitSeconds)
					{
						Logger.Info($"Link for {deviceAddress:X12} still up {waitSeconds}s after teardown");
						return false;
					}
					await Task.Delay(pollMs);
				}
			}
			catch (Exception ex)
			{
				Logger.Debug("WaitForLinkDrop " + ex.Message);
			}
			// An exception ends the wait as if the link had dropped.
			return true;
		}

		/// <summary>
		/// Unpairs given device
		/// </summary>
		/// <param name="deviceAddress"></param>
		/// <returns>Returns true if we can pair with devcie</returns>
		public async Task<bool> UnpairDevice(ulong deviceAddress)
		{
			var availableForPairing = false;

			var selectedDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(deviceAddress);

			if (selectedDevice is not null)
			{
				var deviceInformation = selectedDevice.DeviceInformation;
				if (deviceInformation is not null && deviceInformation.Pairing is not null)
				{
					// Only a paired device is unpaired; one that is not paired returns false.
					if (deviceInformation.Pairing.IsPaired)
					{
						var unpairingResult = await deviceInformation.Pairing.UnpairAsync();
						Logger.Debug($"UnpairDevice {unpairingResult.Status}");
						// Both unpaired outcomes invalidate the cached paired list, so the next
						// query enumerates again; any other outcome reports whether the system
						// says the device can pair.
						if (unpairingResult is not null && (unpairingResult.Status == DeviceUnpairingResultStatus.Unpaired || unpairingResult.Status == DeviceUnpairingResultStatus.AlreadyUnpaired))
						{
							availableForPairing = true;
							InvalidatePairedDevices();
						}
						else
						{
							availableForPairing = deviceInformation.Pairing.CanPair;
						}
					}
				}
				selectedDevice.Dispose();
			}

			return availableForPairing;
		}

		public void SetDelay(int txDelayMS)
		{
			// Sets a value on the DataTransmission type itself, so it applies to every device, not
			// just one.
			DataTransmission.SendDelay = txDelayMS;
		}

		/// <summary>
		/// A peer can report its failures back to us by changing its status characteristic,
		/// which arrives as an ordinary notification
		/// </summary>
		public async Task<byte[]?> ReadDeviceStatusRegister(ulong deviceAddress)
		{
			// Only connected sessions are asked; an unknown address gives null rather than an
			// empty array.
			var device = GetDeviceFromAddress(deviceAddress);
			if (device is null)
			{
				return null;
			}
			return await device.ReadStatusRegisterAsync();
		}

		/// <summary>
		/// Get the bluetooth device from its bluetooth address
		/// </summary>
		/// <param name="deviceAddress"></param>
		/// <returns></returns>
		public Device? GetDeviceFromAddress(ulong deviceAddress)
		{
			Device? device;
			lock (connectedDevicesLock)
			{
				// Only connected sessions with device information match, either by a name equal to
				// the unpadded uppercase hex address or by the address; 0x1A2B matches the name
				// 1A2B.
				device = listConnectedDevices.Where(x => x.deviceInformation != null && (x.deviceInformation.Name == deviceAddress.ToString("X") || x.DeviceAddress == deviceAddress)).FirstOrDefault();
			}
			return device;
		}

		/// <summary>
		/// Get the device id of a device from its ble address. This might only return an ID
		/// using the properties to find a list of paired devices
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		public async Task<string> GetIdFromAddress(ulong address)
		{
			string id = "";
			try
			{
				// Opens a temporary device object for its system Id and disposes it; a failure or
				// an unknown address gives an empty string.
				var device = await BluetoothLEDevice.FromBluetoothAddressAsync(address);
				if (device != null)
				{
					id = device.DeviceId;

					device.Dispose();
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
			return id;
		}
	}

}
