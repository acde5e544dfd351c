/*
 * Adapts the card-transfer interface onto a separate companion service. Most methods forward one
 * call to serenityCompanion and log whether it reported success; the synchronous ones block on
 * that async call through Task.Run(...).Result. A single-shot 500 ms timer restarts itself after
 * each pass and polls the service, over the pipe first and HTTP as a fallback, whenever IsActive
 * is set and either a device is selected or ForceCheckPackets is on. Each poll reply is compared
 * with the previous one, so NFC, disconnect, send-failure, card-unresponsive and relay-rejection
 * notifications fire once per change. The reply's packets then go through OnProcessPacket, which
 * logs them by endpoint, answers request messages with an Ok acknowledgement and raises
 * PacketNotification. selectedDeviceAddress is the shared state that ties these together: sending,
 * connecting or acknowledging selects a device and so enables polling for it, while disconnect and
 * release clear it.
 */
using System.IO;
using System.Timers;
using SerenityCompanion.Models.Models;
using TransferService.VirtualChannel.Models.Models;
using GetDeviceFromAddressReply = SerenityCompanion.Models.Models.GetDeviceFromAddressReply;
using TransferService.Core.Interfaces;
using DorlaDex.Common.TransferService.Core;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Interfaces;
using DorlaDex.Common.TransferService.Core.Models;
using DorlaDex.Common.TransferService.SerenityCompanion.Consts;
using DorlaDex.Common.Utilities;

namespace DorlaDex.Common.TransferService.SerenityCompanion;

using global::TransferService.Core.Models;
using global::TransferService.Core.Enum;

/// <summary>
/// The timer callback runs on a thread-pool thread, so OnProcessPacket, the automatic
/// acknowledgements and every event below are raised off the caller's thread, while public methods
/// called from elsewhere write selectedDeviceAddress concurrently.
/// </summary>
public class TransferServiceImpl : ITransferService, IDeviceRelease
{
    /// <summary>
    /// Protected, so subclasses that override the virtual members such as OnProcessPacket log
    /// through the same instance.
    /// </summary>
    protected ILogger Logger;
    /// <summary>
    /// Used only as the fallback transport for poll requests in CheckPackets, with its timeout set
    /// once in the constructor.
    /// </summary>
    private HttpUtils httpUtils;
    /// <summary>
    /// Primary transport for poll requests. It is declared nullable but is always assigned in the
    /// constructor, which is why CheckPackets dereferences it with !.
    /// </summary>
    private DevicePipeClient? devicePipe;
    /// <summary>
    /// Single-shot timer (AutoReset false) that the Elapsed handler restarts itself, so one poll
    /// finishes before the next 500 ms wait begins and polls never overlap.
    /// </summary>
    private System.Timers.Timer? checkForPacketsTimer;
    /// <summary>
    /// The three Seq fields are high-water marks of counters reported by the service. A
    /// notification fires only when a reply carries a larger value, and the first reply seeds all
    /// three so counts built up before this client began polling never fire.
    /// </summary>
    private long lastBRIRETORelayRejectedSeq;
    private long lastSendFailedSeq;
    private long lastCardUnresponsiveSeq;
    /// <summary>
    /// Written by GetAvailableDevices when its reply arrives and read by
    /// GetAvailableDevicesCommsType from any thread; volatile makes the latest write visible to
    /// those readers.
    /// </summary>
    private volatile CommsType availableDevicesCommsType;

    /// <summary>
    /// Raised from the polling thread for NFC, disconnect, send-failure and card-unresponsive
    /// changes, always stamped with the currently selected address rather than an address taken
    /// from the reply.
    /// </summary>
    public event DeviceNotificationHandler? DeviceNotification;
    /// <summary>
    /// Raised once per polled packet, after any endpoint-specific logging and automatic
    /// acknowledgement for that packet has completed.
    /// </summary>
    public event PacketNotificationHandler? PacketNotification;
    public event JsonNotificationHandler? JsonNotification;
    public event APDUNotificationHandler? APDUNotification;
    public event StatusNotificationHandler? StatusNotification;
    public event PacketErrorNotificationHandler? PacketErrorNotification;
    /// <summary>
    /// Raised at most once per poll, even when the counter jumped by more than one, and carries the
    /// status code from that same reply.
    /// </summary>
    public event BRIRETORelayRejectedHandler? BRIRETORelayRejected;
    
    /// <summary>
    /// Gates all polling: while false, the timer keeps firing every 500 ms but the handler only
    /// restarts it.
    /// </summary>
    public bool IsActive { get; set; }
    /// <summary>
    /// Lets polling run with no device selected; the poll request then carries device address 0.
    /// </summary>
    public bool ForceCheckPackets { get; set; }
    public bool WebServiceAvailable { get; set; }
    public bool FIDO2TransactionStarted { get; set; }
    public bool FIDO2AwaitingUserGesture { get; set; }
    /// <summary>
    /// High-water mark sent as lastRequested on every poll. It starts as the construction time in
    /// UTC ticks, is raised to the largest added value of any processed packet, and is never
    /// lowered here.
    /// </summary>
    public long checkForPacketsLastRequested { get; set; }
    /// <summary>
    /// Previous poll reply, used as the baseline for change detection. While it is null the next
    /// reply only seeds the sequence counters, so setting it to null from outside makes the
    /// following poll a fresh baseline.
    /// </summary>
    public CheckPacketsReply? lastCheckForPackets { get; set; }
    
    /// <summary>
    /// Stays null if its constructor threw. Every forwarding method dereferences it with !.
    /// </summary>
    private SerenityCompanionImpl? serenityCompanion;
    /// <summary>
    /// Zero means no device. A nonzero value enables polling and is both the address sent in poll
    /// requests and the address put on every notification.
    /// </summary>
    private ulong selectedDeviceAddress { get; set; } = 0;
    
    /// <summary>
    /// Changes the selection only for a nonzero address that differs from the current one. Example:
    /// with 0x1234 selected, SelectDevice(0) and SelectDevice(0x1234) both leave it as 0x1234, and
    /// SelectDevice(0x5678) switches to 0x5678; passing zero never clears the selection.
    /// </summary>
    private void SelectDevice(ulong deviceAddress)
    {
        // connecting or active device changed
        if (deviceAddress > 0 && selectedDeviceAddress != deviceAddress)
        {
            Logger.Info($"Draining replies for device {deviceAddress:X12}");
            // Because the log line above is inside the change check, repeated sends to the same
            // device do not repeat it.
            selectedDeviceAddress = deviceAddress;
        }
    }
    
    /// <summary>
    /// Clears the selection for zero or for the selected address and ignores any other address.
    /// Example: with 0x1234 selected, DeselectDevice(0x5678) keeps 0x1234 selected, while
    /// DeselectDevice(0) or DeselectDevice(0x1234) clears it.
    /// </summary>
    private void DeselectDevice(ulong deviceAddress)
    {
        // only deselect if the address matches the active device
        if (deviceAddress == 0 || selectedDeviceAddress == deviceAddress)
        {
            // Once this is zero, polling stops unless ForceCheckPackets is set, and no further
            // Disconnected notification can be raised.
            selectedDeviceAddress = 0;
        }
    }
    
    public TransferServiceImpl(ILogger logger)
    {
        // Logger is assigned first because the HTTP helper, the pipe client and the companion
        // client all receive it.
        Logger = logger;
        httpUtils = new HttpUtils(Logger);
        // The timeout applies to the HTTP fallback of every poll, so a service that is down delays
        // each poll cycle by up to this long before the timer restarts.
        httpUtils.SetTimeout(DataTransmission.HttpClientTimeoutSeconds);

        devicePipe = new DevicePipeClient(Logger);
        
        // catch start up errors
        try
        {
            // A failure here is logged and rethrown, since every forwarding method needs this
            // client.
            serenityCompanion = new SerenityCompanionImpl(logger);
        }
        catch (Exception e)
        {
            Logger.Info(e);
            throw;
        }

        // Single-shot 500 ms interval; the handler restarts the timer, so the real period is 500
        // ms plus the time a poll and its packet handling take.
        checkForPacketsTimer = new(500) { AutoReset = false };
        checkForPacketsTimer.Elapsed += CheckForPacketsTimer_Elapsed;
        // Seeds the high-water mark with the current UTC time in ticks before the first poll reads
        // it.
        checkForPacketsLastRequested = DateTime.UtcNow.Ticks;
        // Starts at once, but the handler does nothing beyond restarting the timer until IsActive
        // is set and a device is selected or ForceCheckPackets is on.
        checkForPacketsTimer.Start();
    }
    
    /// <summary>
    /// Runs one poll pass: fetch a reply, raise change notifications against the previous reply,
    /// store it, handle its packets in order, then rearm the timer.
    /// </summary>
    private async void CheckForPacketsTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        // Stopping first ensures a single-shot timer does not run again while this pass is still
        // awaiting the service or packet handling.
        checkForPacketsTimer?.Stop();
        try
        {
            if (IsActive)
            {
                // Without a selected device the poll request would carry address 0, so polling then
                // happens only when ForceCheckPackets asks for it.
                if (selectedDeviceAddress > 0 || ForceCheckPackets)
                {
                    var checkPacketsReply = await CheckPackets();
                    // A null reply, meaning neither pipe nor HTTP answered, skips the whole pass and
                    // leaves lastCheckForPackets and the sequence marks unchanged, so the next
                    // successful reply is compared against the last good one.
                    if (checkPacketsReply != null)
                    {
                        Logger.Debug($"checkPacketsReply NFCPresent {checkPacketsReply.NFCPresent} NFCPolling {checkPacketsReply.NFCPolling} NFCReaderStateType {(NFCReaderStateType)checkPacketsReply.NFCReaderStateType}");
                        // On the first reply lastCheckForPackets is null, the right side of the
                        // comparison is null, and the check counts as a change, so a first-reply
                        // notification is raised here.
                        if (checkPacketsReply.NFCPresent != lastCheckForPackets?.NFCPresent)
                        {
                            DeviceNotification?.Invoke(new NotificationArgs{
                                NotificationType = NotificationType.NFCPresent,
                                DeviceAddress = selectedDeviceAddress,
                                NFCReaderStateType = (NFCReaderStateType)checkPacketsReply.NFCReaderStateType});
                        }
                        // NFCPolling is a plain bool, so on the first reply this compares against null
                        // and always counts as a change. One of the two polling notifications
                        // therefore fires on the first reply, and after that only on a flip.
                        if (checkPacketsReply.NFCPolling != lastCheckForPackets?.NFCPolling)
                        {
                            if (checkPacketsReply.NFCPolling)
                            {
                                DeviceNotification?.Invoke(new NotificationArgs{
                                    NotificationType = NotificationType.NFCPolling,
                                    DeviceAddress = selectedDeviceAddress});
                            }
                            else
                            {
                                DeviceNotification?.Invoke(new NotificationArgs{
                                    NotificationType = NotificationType.NFCPollingStopped,
                                    DeviceAddress = selectedDeviceAddress});
                            }
                        }
                        // Only the transition to not connected is reported, and only while a device is
                        // selected. A reply that flips to connected raises nothing, and a disconnect
                        // seen while polling only through ForceCheckPackets is ignored.
                        if (checkPacketsReply.connected != lastCheckForPackets?.connected)
                        {
                            if (!checkPacketsReply.connected && selectedDeviceAddress > 0)
                            {
                                DeviceNotification?.Invoke(new NotificationArgs{
                                    NotificationType = NotificationType.Disconnected,
                                    DeviceAddress = selectedDeviceAddress});
                            }
                        }
                        // Skipped on the first reply, whose value becomes the baseline below. Example:
                        // baseline 3 and a later reply of 5 give one SendFailed notification and store
                        // 5, and another reply of 5 raises nothing.
                        if (lastCheckForPackets != null && checkPacketsReply.SendFailedSeq > lastSendFailedSeq)
                        {
                            lastSendFailedSeq = checkPacketsReply.SendFailedSeq;
                            Logger.Error($"The companion service could not send a command for this device");
                            DeviceNotification?.Invoke(new NotificationArgs{
                                NotificationType = NotificationType.SendFailed,
                                DeviceAddress = selectedDeviceAddress});
                        }
                    
                        // This baseline step must run before lastCheckForPackets is assigned below,
                        // because the null test is the only way the first reply is recognised; moving
                        // that assignment up would mean no baseline is ever captured.
                        if (lastCheckForPackets == null)
                        {
                            lastBRIRETORelayRejectedSeq = checkPacketsReply.BRIRETORelayRejectedSeq;
                            lastSendFailedSeq = checkPacketsReply.SendFailedSeq;
                            lastCardUnresponsiveSeq = checkPacketsReply.CardUnresponsiveSeq;
                        }
                        else if (checkPacketsReply.BRIRETORelayRejectedSeq > lastBRIRETORelayRejectedSeq)
                        {
                            // The mark is raised before the event is raised, so a handler that throws
                            // has already consumed this increase and it is not raised again on the
                            // next poll.
                            lastBRIRETORelayRejectedSeq = checkPacketsReply.BRIRETORelayRejectedSeq;
                            Logger.Error($"BRIRETO relay rejected by the companion service with {checkPacketsReply.BRIRETORelayRejectedStatusCode}");
                            BRIRETORelayRejected?.Invoke(new BRIRETORelayRejectedArgs{
                                DeviceAddress = selectedDeviceAddress,
                                StatusCode = checkPacketsReply.BRIRETORelayRejectedStatusCode
                            });
                        }
                        // The companion service is implicitly connected when a card is physically attached, we cannot order the card into doing something,
                        // so the recommended action is to disconnect and reconnect
                        if (lastCheckForPackets != null && checkPacketsReply.CardUnresponsiveSeq > lastCardUnresponsiveSeq)
                        {
                            // Same rule as the other counters: seeded from the first reply, then one
                            // notification per poll in which the value grows, however large the
                            // increase.
                            lastCardUnresponsiveSeq = checkPacketsReply.CardUnresponsiveSeq;
                            Logger.Error($"The companion service reports this card is connected but not processing anything sent to it");
                            DeviceNotification?.Invoke(new NotificationArgs{
                                NotificationType = NotificationType.CardUnresponsive,
                                DeviceAddress = selectedDeviceAddress});
                        }
                    
                        // The stored reply is the baseline for the next pass's comparisons, and it is
                        // stored before the packets are processed.
                        lastCheckForPackets = checkPacketsReply;
                    
                        // A null list and an empty list both mean there is nothing to dispatch this
                        // pass.
                        if (checkPacketsReply.packets != null)
                        {
                            if (checkPacketsReply.packets.Count > 0)
                            {
                                foreach (var msg in checkPacketsReply.packets)
                                {
                                    // Packets are handled strictly in order, each awaited, including
                                    // any acknowledgement it triggers. OnProcessPacket catches its own
                                    // exceptions, so one undecodable packet does not stop the rest of
                                    // the loop.
                                    await OnProcessPacket(msg.deviceAddress, msg.deviceEndpointType, msg.payload.ToList());

                                    // Raises the high-water mark to the newest added value seen, even
                                    // when packets arrive out of order; the updated value is sent on
                                    // the next poll.
                                    if (msg.added > checkForPacketsLastRequested)
                                    {
                                        checkForPacketsLastRequested = msg.added;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // A failed poll or a throwing handler ends this pass only; the timer is rearmed below.
            Logger.Error($"CheckForPackets {ex.Message}");
        }
        // Rearming here, at the end of every pass including the inactive, no-reply and failed
        // cases, is what keeps polling alive.
        checkForPacketsTimer?.Start();
    }
    
    /// <summary>
    /// Public as well as used by the timer. A direct call sends the same selected address and
    /// high-water mark but does not update lastCheckForPackets or raise any notifications.
    /// </summary>
    public async Task<CheckPacketsReply?> CheckPackets()
    {
        // Used only when the pipe gives no reply.
        var uri = DataTransmission.SerenityCompanionBaseUri + "serenity/checkpackets";
        var request = new CheckPacketsRequest
        {
            deviceAddress = selectedDeviceAddress,
            lastRequested = checkForPacketsLastRequested
        };

        // The pipe is tried first with the command name; a null result, rather than an exception,
        // is what triggers the HTTP fallback on the next line.
        var reply = await devicePipe!.SendAsync<CheckPacketsRequest, CheckPacketsReply>("checkpackets", request);
        // ??= posts the same request over HTTP only when the pipe returned null, so the method
        // returns null only when both transports fail to give a reply.
        reply ??= await httpUtils.HttpPost<CheckPacketsRequest, CheckPacketsReply>(request, uri);
        
        return reply;
    }
    
    /// <summary>
    /// Blocks the calling thread until the companion service replies, running the async call on the
    /// thread pool so this synchronous interface method can return a value.
    /// </summary>
    public IDevice GetDeviceFromAddress(ulong deviceAddress)
    {
        IDevice? device = null;
        var reply = Task.Run(async () => await serenityCompanion!.GetDeviceFromAddress(deviceAddress)).Result;
        if (reply != null)
        {
            device = reply.device;
        }
        // With no reply the interpolated Success is null, and the log shows an empty value.
        Logger.Info($"GetDeviceFromAddress {reply?.Success}");

        // The ! only silences the compiler; when there was no reply the caller receives null.
        return device!;
    }
    
    /// <summary>
    /// Same blocking pattern as GetDeviceFromAddress, but it returns the service's DeviceInfo; the
    /// caller gets null when no reply arrives.
    /// </summary>
    public DeviceInfo GetDeviceInfoFromAddress(ulong deviceAddress)
    {
        DeviceInfo? device = null;
        var reply = Task.Run(async () => await serenityCompanion!.GetDeviceInfoFromAddress(deviceAddress)).Result;
        if (reply != null)
        {
            device = reply.device;
        }
        Logger.Info($"GetDeviceInfoFromAddress {reply?.Success}");

        return device!;
    }
    
    /// <summary>
    /// Get the communication type, Bluetooth or USB
    /// </summary>
    /// <returns></returns>
    public CommsType GetCommsType()
    {
        // Fixed value: this implementation reports both transports regardless of what the service
        // currently sees.
        return CommsType.Both;
    }
    
    /// <summary>
    /// Get the available devices comms type
    /// </summary>
    /// <returns></returns>
    public CommsType GetAvailableDevicesCommsType()
    {
        // Reflects the most recent GetAvailableDevices call and holds the enum default both before
        // any call and after a call that got no reply.
        return availableDevicesCommsType;
    }
    
    /// <summary>
    /// Blocks until the service replies; a missing reply yields an empty list, otherwise the
    /// reply's own list is returned as is.
    /// </summary>
    public List<ushort> GetCommandHistory(ulong deviceAddress)
    {
        var commandHistoryReply = Task.Run(async () => await serenityCompanion!.GetCommandHistory(deviceAddress)).Result;
        Logger.Info($"GetCommandHistory {commandHistoryReply?.Success}");

        var commandHistory = new List<ushort>();
        if (commandHistoryReply != null)
        {
            commandHistory = commandHistoryReply.CommandHistory;
        }

        return commandHistory;
    }
    
    /// <summary>
    /// Returns 0 when the service gives no reply, so callers see 0 both for a missing reply and for
    /// a reply that carries 0.
    /// </summary>
    public int GetTXMaxFrameSize()
    {
        var txMaxFrameSizeReply = Task.Run(async () => await serenityCompanion!.GetTXMaxFrameSize()).Result;
        Logger.Info($"GetTXMaxFrameSize {txMaxFrameSizeReply?.Success}");

        int txMaxFrameSize = 0;
        if (txMaxFrameSizeReply != null)
        {
            txMaxFrameSize = txMaxFrameSizeReply.OverrideTXMTULength;
        }

        return txMaxFrameSize;
    }
    
    /// <summary>
    /// Same pattern as GetTXMaxFrameSize for the receive direction, again returning 0 when no reply
    /// arrives.
    /// </summary>
    public int GetRXMaxFrameSize()
    {
        var rxMaxFrameSizeReply = Task.Run(async () => await serenityCompanion!.GetRXMaxFrameSize()).Result;
        Logger.Info($"GetRXMaxFrameSize {rxMaxFrameSizeReply?.Success}");

        int rxMaxFrameSize = 0;
        if (rxMaxFrameSizeReply != null)
        {
            rxMaxFrameSize = rxMaxFrameSizeReply.OverrideRXMTULength;
        }

        return rxMaxFrameSize;
    }
    
    /// <summary>
    /// Check if the device connection should be maintained
    /// </summary>
    /// <param name="deviceAddress">The 48 bit BT MAC address of the device</param>
    /// <returns></returns>
    public bool IsMaintainConnection(ulong deviceAddress)
    {
        // Always false, whatever the address.
        return false;
    }
    
    /// <summary>
    /// Reads the whole firmware file into memory; File.ReadAllBytes exceptions, such as a missing
    /// file, propagate to the caller before anything is sent.
    /// </summary>
    public virtual Task SendCommandFirmwareDownload(ulong deviceAddress, string fileName)
    {
        var fileBuffer = File.ReadAllBytes(fileName);
        // The byte overload blocks until the service has answered the download request, so the
        // task returned below is already complete when the caller receives it.
        SendCommandFirmwareDownload(deviceAddress, fileBuffer);
        return Task.FromResult<Task>(null!);
    }
    
    /// <summary>
    /// Selects the device first, which starts polling for it so progress and reply packets are
    /// picked up, then blocks until the service accepts or rejects the buffer.
    /// </summary>
    public void SendCommandFirmwareDownload(ulong deviceAddress, byte[] fileBuffer)
    {
        // make sure we have connected to this device
        SelectDevice(deviceAddress);
        
        var sendCommandReply = Task.Run(async () => await serenityCompanion!.SendCommandFirmwareDownload(deviceAddress, fileBuffer)).Result;
        Logger.Info($"SendCommandFirmwareDownload {sendCommandReply?.Success}");
    }
    
    /// <summary>
    /// Get the file size of the firmware file being downloaded
    /// </summary>
    /// <param name="deviceAddress">The 48 bit BT MAC address of the device</param>
    /// <returns></returns>
    public double GetFirmwareDownloadFileSize(ulong deviceAddress)
    {
        // Blocks until the service replies and returns 0 when no reply arrives.
        var getFirmwareDownloadFileSizeReply = Task.Run(async () => await serenityCompanion!.GetFirmwareDownloadFileSize(deviceAddress)).Result;
        Logger.Info($"GetFirmwareDownloadFileSize {getFirmwareDownloadFileSizeReply?.Success}");

        double fileSize = 0;
        if (getFirmwareDownloadFileSizeReply != null)
        {
            fileSize = getFirmwareDownloadFileSizeReply.fileSize;
        }

        return fileSize; 
    }

    public void RequestMissingFrameTest()
    {
        // Blocks until the service replies; the result is only logged.
        var requestMissingFrameTestReply = Task.Run(async () => await serenityCompanion!.RequestMissingFrameTest()).Result;
        Logger.Info($"RequestMissingFrameTest {requestMissingFrameTestReply?.Success}");
    }
    
    /// <summary>
    ///  Send a command to a device using the Pack/PackCommandSend package command
    /// </summary>
    /// <param name="deviceAddress">The 48 bit BT MAC address of the device</param>
    /// <param name="packet">The packet to send</param>
    /// <returns></returns>
    public async Task SendCommand(ulong deviceAddress, Packet packet)
    {
        // make sure we have connected to this device
        SelectDevice(deviceAddress);
        
        var sendCommandReply = await serenityCompanion!.SendCommand(deviceAddress, packet);
        Logger.Info($"SendCommand {sendCommandReply?.Success}");
    }
    
    /// <summary>
    /// Send a command to a device
    /// </summary>
    /// <param name="deviceAddress">The 48 bit BT MAC address of the device</param>
    /// <param name="buffer">Bytes to send to the device</param>
    /// <returns></returns>
    public async Task SendCommand(ulong deviceAddress, byte[] buffer)
    {
        // Forwards to the endpoint overload with a fixed default endpoint, so the selection and
        // logging happen there.
        await SendCommand(deviceAddress, GattServiceEndpointType.LANTARIO_SERVICE, buffer);
    }
    
    /// <summary>
    /// Send a command to a device
    /// </summary>
    /// <param name="deviceAddress">The 48 bit BT MAC address of the device</param>
    /// <param name="gattServiceEndpointType">The GATT endpoint to route the packet to on the device</param>
    /// <param name="buffer">Bytes to send to the device</param>
    /// <returns></returns>
    public async Task SendCommand(ulong deviceAddress, GattServiceEndpointType gattServiceEndpointType, byte[] buffer)
    {
        // The log shows only the length. An empty buffer is still forwarded.
        Logger.Debug($"Sending {buffer.Length} bytes");
        // make sure we have connected to this device
        SelectDevice(deviceAddress);
        
        // As with the Packet overload, the reply's success flag is only logged and no exception is
        // raised for a failed send.
        var sendCommandReply = await serenityCompanion!.SendCommand(deviceAddress, gattServiceEndpointType, buffer);
        Logger.Info($"SendCommand {sendCommandReply?.Success}");
    }
    
    /// <summary>
    /// Send a command to a device on the device watcher endpoint
    /// </summary>
    /// <param name="command"></param>
    /// <param name="type"></param>
    /// <typeparam name="Y"></typeparam>
    /// <returns></returns>
    public virtual Task SendCommand<Y>(string command, RestApiType type)
    {
        return Task.FromResult<Task>(null!);
    }
    
    /// <summary>
    /// Send a command to a device on the device watcher endpoint
    /// </summary>
    /// <param name="request"></param>
    /// <param name="command"></param>
    /// <typeparam name="X"></typeparam>
    /// <typeparam name="Y"></typeparam>
    /// <returns></returns>
    public virtual Task SendCommand<X, Y>(X request, string command)
    {
        return Task.FromResult<Task>(null!);
    }
    
    /// <summary>
    /// Used by clients to send the device an encoded status message
    /// </summary>
    /// <param name="deviceAddress">The 48 bit BT MAC address of the device</param>
    /// <param name="buffer">Bytes to send to the device</param>
    /// <returns></returns>
    public async Task SendStatus(ulong deviceAddress, byte[] buffer)
    {
        // Unlike SendCommand, this does not select the device, so sending a status alone does not
        // start polling for it.
        var sendStatusReply = await serenityCompanion!.SendStatus(deviceAddress, buffer);
        Logger.Debug($"Status Sent");
        Logger.Info($"SendStatus {sendStatusReply?.Success}");
    }
    
    /// <summary>
    /// Gets a list of the available devices (Bluetooth or USB)
    /// </summary>
    /// <param name="showPairedDevices"></param>
    /// <returns></returns>
    public async Task<List<DeviceInfo>> GetAvailableDevices(bool showPairedDevices)
    {
        // The local variable shadows the field, which is why the field is written through this
        // below; it starts at the enum default so a missing reply resets the stored type.
        var availableDevicesCommsType = default(CommsType);
        List<DeviceInfo>? availableDevices = new List<DeviceInfo>();
        // If the service gives no reply, the caller receives an empty list and the stored comms
        // type falls back to the default.
        var availableDevicesReply = await serenityCompanion!.GetAvailableDevices(showPairedDevices);
        if (availableDevicesReply != null)
        {
            availableDevicesCommsType = availableDevicesReply.CommsType;
            availableDevices = availableDevicesReply.AvailableDevices;
        }
        // Written after the call completes, so a concurrent reader sees the previous value until
        // the reply has arrived.
        this.availableDevicesCommsType = availableDevicesCommsType;
        Logger.Info($"GetAvailableDevices {availableDevicesReply?.Success}");
        
        return availableDevices;
    }
    
    public async Task ShowPairedDevices(bool showPairedDevices)
    {
        // Only the outcome is logged; the device list itself has to be fetched with
        // GetAvailableDevices or GetPairedDevices.
        var showPairedDevicesReply = await serenityCompanion!.ShowPairedDevices(showPairedDevices);
        Logger.Info($"ShowPairedDevices {showPairedDevicesReply?.Success}");
    }
          
    /// <summary>
    /// Gets a list of the paired devices
    /// </summary>
    /// <returns></returns>
    public async Task<List<DeviceInfo>> GetPairedDevices()
    {
        // Stays empty when the service gives no reply; otherwise the reply's list is returned as
        // is.
        var pairedDevices = new List<DeviceInfo>();
        var pairedDevicesReply = await serenityCompanion!.GetPairedDevices();
        if (pairedDevicesReply != null)
        {
            pairedDevices = pairedDevicesReply.PairedDevices;
        }
        Logger.Info($"GetPairedDevices {pairedDevicesReply?.Success}");

        return pairedDevices;
    }
          
    /// <summary>
    /// Checks to see if the Bluetooth Adapter is supported
    /// </summary>
    /// <returns></returns>
    public async Task<bool> IsAdapterSupported()
    {
        // Asks the service whether Bluetooth Low Energy is supported; no reply is treated as
        // unsupported.
        var isBluetoothLowEnergySupportedReply = await serenityCompanion!.IsBluetoothLowEnergySupported();
        Logger.Info($"IsBluetoothLowEnergySupported {isBluetoothLowEnergySupportedReply?.Success}");

        bool isSupported = false;
        if (isBluetoothLowEnergySupportedReply != null)
        {
            isSupported = isBluetoothLowEnergySupportedReply!.IsSupported;
        }
        return isSupported;
    }
          
    /// <summary>
    /// Gets the adapter MAC address for informational purposes
    /// </summary>
    /// <returns></returns>
    public async Task<string?> GetBluetoothAdapterAddress()
    {
        // Returns null when the service gives no reply, and otherwise whatever address text it
        // reports.
        var getBluetoothAdapterAddressReply = await serenityCompanion!.GetBluetoothAdapterAddress();
        Logger.Info($"GetBluetoothAdapterAddress {getBluetoothAdapterAddressReply?.Success}");

        return getBluetoothAdapterAddressReply?.AdapterAddress;
    }
          
    /// <summary>
    /// Resets the error status on the Bluetooth adapter
    /// </summary>
    public void ResetAdapterStatus()
    {
        // Blocks the calling thread until the service replies; the outcome is only logged.
        var resetAdapterStatusReply = Task.Run(async () => await serenityCompanion!.ResetAdapterStatus()).Result;
        Logger.Info($"ResetAdapterStatus {resetAdapterStatusReply?.Success}");
    }
          
    /// <summary>
    /// Gets the state of the adapter
    /// </summary>
    /// <returns></returns>
    public async Task<bool> GetAdapterStatus()
    {
        // No reply is reported as false, the same as an adapter that is off.
        var getBluetoothStateAsyncReply = await serenityCompanion!.GetBluetoothStateAsync();
        Logger.Info($"GetAdapterStatus {getBluetoothStateAsyncReply?.Success}");

        bool bluetoothState = false;
        if (getBluetoothStateAsyncReply != null)
        {
            bluetoothState = getBluetoothStateAsyncReply.bluetoothState;
        }
        return bluetoothState;
    }
          
    /// <summary>
    /// Enables the adapter
    /// </summary>
    public async Task EnableAdapter()
    {
        // The same service call as DisableAdapter with true; the outcome is only logged and not
        // returned.
        var changeBluetoothStateReply = await serenityCompanion!.ChangeBluetoothStateAsync(true);
        Logger.Info($"EnableAdapter {changeBluetoothStateReply?.Success}");
    }
          
    /// <summary>
    /// Disables the adapter
    /// </summary>
    public async Task DisableAdapter()
    {
        // The same service call as EnableAdapter with false.
        var changeBluetoothStateReply =  await serenityCompanion!.ChangeBluetoothStateAsync(false);
        Logger.Info($"DisableAdapter {changeBluetoothStateReply?.Success}");
    }
          
    /// <summary>
    /// Enables messages to be sent or received, used for power optimization
    /// </summary>
    /// <param name="enable"></param>
    public void EnableMessaging(bool enable)
    {
        // Blocks until the service replies; the outcome is only logged.
        var enableMessagingReply = Task.Run(async () => await serenityCompanion!.EnableMessaging(enable)).Result;
        Logger.Info($"EnableMessaging {enableMessagingReply?.Success}");
    }
          
    /// <summary>
    /// Checks to see if the device watcher is currently scanning for devices
    /// </summary>
    /// <returns></returns>
    public bool IsScanning()
    {
        // Blocks the calling thread until the service answers.
        var isScanningReply = Task.Run(async () => await serenityCompanion!.IsScanning()).Result;
        Logger.Info($"IsScanning {isScanningReply?.Success}");
        
        return isScanningReply?.isScanning ?? false;
    }
    
    /// <summary>
    /// Starts scanning for Lantario devices
    /// </summary>
    /// <param name="clear"></param>
    /// <returns></returns>
    public async Task<bool> StartScanning(bool clear = false)
    {
        var success = false;
        // The first argument is always true here; only clear comes from the caller.
        var startScanningReply = await serenityCompanion!.StartScanning(true, clear);
        if (startScanningReply != null)
        {
            // Success comes only from the reply, so a missing reply returns false.
            success = startScanningReply.Success;
        }
        Logger.Info($"StartScanning {success}");
        
        return success;
    }
          
    /// <summary>
    /// Stops scanning for Lantario devices
    /// </summary>
    /// <returns></returns>
    public async Task StopScanning()
    {
        // The outcome is only logged.
        var stopScanningReply  = await serenityCompanion!.StopScanning();
        Logger.Info($"StopScanning {stopScanningReply?.Success}");
    }

    public async Task<bool> AcquireScan(string owner, bool clear = false)
    {
        // Maps directly onto StartScanning, passing clear through; owner is not recorded.
        return await StartScanning(clear);
    }

    public async Task ReleaseScan(string owner)
    {
        // Maps directly onto StopScanning.
        await StopScanning();
    }

    public async Task SuppressScan(string reason)
    {
        await Task.FromResult<Task>(null!);
    }

    public async Task ResumeScan(string reason)
    {
        await Task.FromResult<Task>(null!);
    }

    public async Task RestartScan(string reason)
    {
        await Task.FromResult<Task>(null!);
    }

    public async Task<byte[]?> ReadDeviceStatusRegister(ulong deviceAddress)
    {
        return await Task.FromResult<byte[]?>(null);
    }

    /// <summary>
    /// Checks to see if the device watcher is currently watching for devices
    /// </summary>
    /// <returns></returns>
    public bool IsWatching()
    {
        return false;
    }
          
    /// <summary>
    /// Starts watching for devices
    /// </summary>
    /// <param name="clear"></param>
    /// <returns></returns>
    public async Task StartWatcher(bool clear = false)
    {
        await Task.Delay(0);
    }
          
    /// <summary>
    /// Stops watching for devices
    /// </summary>
    /// <returns></returns>
    public async Task StopWatcher()
    {
        await Task.Delay(0);
    }
          
    /// <summary>
    /// Gets a list of the watched devices
    /// </summary>
    /// <returns></returns>
    public List<DeviceInfo> GetDeviceWatcherDevices()
    {
        return null!;
    }
          
    /// <summary>
    /// Connects to a device
    /// </summary>
    /// <param name="connectionSettings"></param>
    /// <returns></returns>
    public async Task<bool> ConnectToDevice(ConnectionSettings connectionSettings)
    {
        // The second argument is always false here.
        var connectReply = await serenityCompanion!.ConnectToDevice(connectionSettings, false);
        Logger.Info($"ConnectToDevice {connectReply?.Success}");

        bool connected = false;
        if (connectReply != null)
        {
            connected = connectReply.Connected;
            // The device is selected only after a confirmed connection, so a failed or unanswered
            // connect keeps whatever device was selected before. Example: with 0x1234 selected, a
            // failed connect to 0x5678 leaves polling on 0x1234.
            if (connectReply.Connected)
            {
                SelectDevice(connectionSettings.deviceAddress);
            }
        }
        return connected;
    }
          
    /// <summary>
    /// Sees if we are connected to a device
    /// </summary>
    /// <param name="deviceAddress"></param>
    /// <returns></returns>
    public bool IsConnected(ulong deviceAddress)
    {
        // Blocks until the service replies; no reply is reported as not connected.
        var isConnectedReply = Task.Run(async () => await serenityCompanion!.IsConnected(deviceAddress)).Result;
        Logger.Info($"IsConnected {isConnectedReply?.Success}");

        bool isConnected = false;
        if (isConnectedReply != null)
        {
            isConnected = isConnectedReply.isConnected;
        }
        return isConnected;
    }
          
    /// <summary>
    /// Sees if we are currently connecting to a device
    /// </summary>
    /// <param name="deviceAddress"></param>
    /// <returns></returns>
    public bool IsDeviceConnecting(ulong deviceAddress)
    {
        // Blocks until the service replies; no reply is reported as not connecting.
        var isDeviceConnectingReply = Task.Run(async () => await serenityCompanion!.IsDeviceConnecting(deviceAddress)).Result;
        Logger.Info($"IsDeviceConnecting {isDeviceConnectingReply?.Success}");

        bool isDeviceConnecting = false;
        if (isDeviceConnectingReply != null)
        {
            isDeviceConnecting = isDeviceConnectingReply.isDeviceConnecting;
        }
        return isDeviceConnecting;
    }
          
    /// <summary>
    /// Ask the platform directly if the device is connected.
    /// This is used to see if devices are connected when connected to an existing device.
    /// </summary>
    /// <param name="deviceAddress"></param>
    /// <returns></returns>
    public async Task<bool> IsDeviceConnected(ulong deviceAddress)
    {
        // The awaited counterpart of IsConnected for the service's direct connection query; no
        // reply is reported as false.
        var isDeviceConnectedReply = await serenityCompanion!.IsDeviceConnected(deviceAddress);
        Logger.Info($"IsDeviceConnected {isDeviceConnectedReply?.Success}");

        bool isDeviceConnected = false;
        if (isDeviceConnectedReply != null)
        {
            isDeviceConnected = isDeviceConnectedReply.isDeviceConnected;
        }
        return isDeviceConnected;
    }

    public async Task<bool> IsDevicePresent(ulong deviceAddress)
    {
        // No reply is reported as not present.
        var isDevicePresentReply = await serenityCompanion!.IsDevicePresent(deviceAddress);
        Logger.Info($"IsDevicePresent {isDevicePresentReply?.Success}");

        bool isDevicePresent = false;
        if (isDevicePresentReply != null)
        {
            isDevicePresent = isDevicePresentReply.isDevicePresent;
        }
        return isDevicePresent;
    }

    /// <summary>
    /// Disconnects from a device
    /// </summary>
    /// <param name="deviceAddress"></param>
    /// <returns></returns>
    public bool DisconnectDevice(ulong deviceAddress)
    {
        // Blocks until the service replies, then deselects regardless of the reply, so polling for
        // this device stops even when the disconnect failed or got no answer.
        var disconnectReply = Task.Run(async () => await serenityCompanion!.DisconnectDevice(deviceAddress)).Result;
        Logger.Info($"DisconnectDevice {disconnectReply?.Success}");
        DeselectDevice(deviceAddress);
        // Always true; the service's own result appears only in the log.
        return true;
    }
          
    /// <summary>
    /// Releases a device at the end of operations
    /// </summary>
    /// <param name="deviceAddress"></param>
    /// <returns></returns>
    public bool ReleaseDevice(ulong deviceAddress)
    {
        // Same shape as DisconnectDevice: blocking call, unconditional deselect of a matching
        // address, and always true.
        var releaseReply = Task.Run(async () => await serenityCompanion!.ReleaseDevice(deviceAddress)).Result;
        Logger.Info($"ReleaseDevice {releaseReply?.Success}");
        DeselectDevice(deviceAddress);
        return true;
    }
          
    /// <summary>
    /// Gets a connected device info for informational purposes
    /// </summary>
    /// <param name="bluetoothAddress"></param>
    /// <returns></returns>
    public async Task<DeviceInfo?> GetConnectedDeviceInfo(ulong bluetoothAddress)
    {
        // Returns null when the service gives no reply.
        var getConnectedDeviceInfoReply = await serenityCompanion!.GetConnectedDeviceInfo(bluetoothAddress);
        Logger.Info($"GetConnectedDeviceInfo {getConnectedDeviceInfoReply?.Success}");

        return getConnectedDeviceInfoReply?.device;
    }
          
    /// <summary>
    ///  Unpairs a device
    /// </summary>
    /// <param name="deviceAddress"></param>
    /// <returns></returns>
    public async Task<bool> UnpairDevice(ulong deviceAddress)
    {
        // Success comes from the reply, so no reply counts as not unpaired.
        var unpairDeviceReply = await serenityCompanion!.UnpairDevice(deviceAddress);
        Logger.Info($"UnpairDevice {unpairDeviceReply?.Success}");

        bool unpaired = false;
        if (unpairDeviceReply != null)
        {
            unpaired = unpairDeviceReply.Success;
        }
        return unpaired;
    }
          
    /// <summary>
    /// Gets the discovery device objects based on the service UUID
    /// </summary>
    /// <returns></returns>
    public async Task<List<DeviceInfo>?> GetDevicesForServiceUUID()
    {
        // The service call blocks the calling thread until the reply arrives, so the returned task
        // is already complete. The result is null when there is no reply.
        var getDevicesForServiceUUIDReply = Task.Run(async () => await serenityCompanion!.GetDevicesForServiceUUID()).Result;
        Logger.Info($"GetDevicesForServiceUUID {getDevicesForServiceUUIDReply?.Success}");

        return getDevicesForServiceUUIDReply?.availableDevices;
    }

    public Packet GetPacket(DeviceEndpointType endpointType, byte[] buffer, bool validCRC=true)
    {
        // Asks the companion service to frame raw message bytes into a Packet for the given
        // endpoint, passing validCRC through. Blocks until the reply and returns null when there
        // is none; the acknowledgements in OnProcessPacket are built this way.
        var getPacketReply = Task.Run(async () => await serenityCompanion!.GetPacket(endpointType, buffer, validCRC)).Result;
        Logger.Info($"GetPacket {getPacketReply?.Success}");

        return getPacketReply?.packet!;
    }

    public Packet GetPacket(DeviceEndpointType endpointType, short packetId, byte[] buffer, bool validCRC=true)
    {
        var getPacketReply = Task.Run(async () => await serenityCompanion!.GetPacket(endpointType, buffer, validCRC)).Result;
        Logger.Info($"GetPacket {getPacketReply?.Success}");

        return getPacketReply?.packet!;
    }

    /// <summary>
    /// Dispatches one polled packet. The header is unpacked once to read MessageType, that type is
    /// routed within the packet's endpoint, and request messages are answered with an Ok
    /// acknowledgement. The generic PacketNotification is raised last.
    /// </summary>
    protected virtual async Task OnProcessPacket(ulong deviceAddress, DeviceEndpointType? deviceEndpointType, List<byte> payload)
    {
        try
        {
            // Use the unpack helper to get the message type
            var messageBase = MessageBaseHelper.UnpackMessage<MessageBase>(payload.ToArray());
            
            // A packet with no endpoint type skips all decoding and acknowledgement but still
            // reaches PacketNotification.
            if (deviceEndpointType != null)
            {
                // Endpoint types without a case here raise only the generic notification.
                switch (deviceEndpointType)
                {
                    case DeviceEndpointType.DiscoveryEndpoint:
                        // Each endpoint has its own try/catch, so a payload that fails to decode
                        // is logged and the packet still reaches PacketNotification below.
                        try
                        {
                            // Message types without a case are ignored here.
                            switch (messageBase.MessageType)
                            {
                                // Get Discovery Endpoints
                                case (int) GarraNorDiscoveryMsgId.GetDiscoveryEndpointAck:
                                    // The same payload bytes are unpacked again, this time as the
                                    // full message type; the endpoint list is parsed from the raw
                                    // bytes as well.
                                    var getDiscoveryEndpointAck = MessageBaseHelper.UnpackMessage<GetDiscoveryEndpointAck>(payload.ToArray());
                                    var availableEndpoints = new List<int>();
                                    if (getDiscoveryEndpointAck != null)
                                    {
                                        availableEndpoints = getDiscoveryEndpointAck.GetListEndpoints(payload.ToArray());
                                    }
                                    Logger.Info($"RECV Get Discovery Endpoint ACK MSGID: {getDiscoveryEndpointAck?.MessageType} with available endpoints {string.Join(", ", availableEndpoints)}");
                                    break;
                                case (int) GarraNorDiscoveryMsgId.GetDiscoveryEndpointVersionAck:
                                    var getDiscoveryEndpointVersionAck = MessageBaseHelper.UnpackMessage<GetDiscoveryEndpointVersionAck>(payload.ToArray());
                                    var availableEndpointsForVersion = new List<int>();
                                    if (getDiscoveryEndpointVersionAck != null)
                                    {
                                        availableEndpointsForVersion = getDiscoveryEndpointVersionAck.GetListEndpoints(payload.ToArray());

                                    }
                                    Logger.Info($"RECV Get Discovery Endpoint with Version ACK MSGID: {getDiscoveryEndpointVersionAck?.MessageType} Version: {getDiscoveryEndpointVersionAck?.Version} with available endpoints {string.Join(", ", availableEndpointsForVersion)}");
                                    break;
                            }
                        } catch (Exception e)
                        {
                            Logger.Error(e.Message ?? "");
                        }
                        break;
                    case DeviceEndpointType.DemoEndpoint:
                        try
                        {
                            switch (messageBase.MessageType)
                            {
                                // Demo Transaction
                                case (int)GarraNorDemoMsgId.GetTransactionStateAck:
                                    // Acknowledgements such as this one are only logged; no reply
                                    // is sent.
                                    var getTransactionStateAck = MessageBaseHelper.UnpackMessage<GetTransactionStateAck>(payload.ToArray());
                                    Logger.Info($"RECV Get Demo Transaction State ACK MSGID: {getTransactionStateAck.MessageType} MSEQ: {getTransactionStateAck.MSeq} TSEQ: {getTransactionStateAck.TSeq} Status: {getTransactionStateAck.Status}");
                                    break;
                                case (int)GarraNorDemoMsgId.GetDemoPinAck:
                                    var getDemoPinAck = MessageBaseHelper.UnpackMessage<GetDemoPinAck>(payload.ToArray());
                                    Logger.Info($"RECV Get Demo Pin ACK MSGID: {getDemoPinAck.MessageType} MSEQ: {getDemoPinAck.MSeq} TSEQ: {getDemoPinAck.TSeq} Status: {getDemoPinAck.Status}");
                                    break;
                                case (int)GarraNorDemoMsgId.GetDemoPinResponse:
                                    // A demo PIN response from the card is one of the messages
                                    // this client must answer.
                                    var getPinResponse = MessageBaseHelper.UnpackMessage<GetDemoPinResponse>(payload.ToArray());
                                    Logger.Info($"RECV Get Demo Pin MSGID: {getPinResponse.MessageType} MSEQ: {getPinResponse.MSeq} TSEQ: {getPinResponse.TSeq} Status: {getPinResponse.Status}");
                                    var retCodeGetPinResponse = GarraNorAckType.Ok;
                                    // The ack echoes the response's MSeq and TSeq with an Ok
                                    // status. GetPacket blocks on the service to frame it, then
                                    // SendCommand sends it to the same device.
                                    var pinResponseAckDemo = GetPacket(DeviceEndpointType.DemoEndpoint, DemoMessage.CreateGetPinResponseAck(getPinResponse.MSeq,
                                        getPinResponse.TSeq, (int)retCodeGetPinResponse), true);
                                    // SendCommand also selects deviceAddress, so answering a
                                    // packet from a device other than the selected one moves the
                                    // selection, and with it the polled address, to that device.
                                    await SendCommand(deviceAddress, pinResponseAckDemo);
                                    break;
                                case (int)GarraNorDemoMsgId.TapAndPinDemoAck:
                                    var tapAndPinDemoAck = MessageBaseHelper.UnpackMessage<TapAndPinDemoAck>(payload.ToArray());
                                    Logger.Info($"RECV Financial Transaction Demo ACK MSGID: {tapAndPinDemoAck.MessageType} MSEQ: {tapAndPinDemoAck.MSeq} TSEQ: {tapAndPinDemoAck.TSeq} Status: {tapAndPinDemoAck.Status}");
                                    break;
                                case (int)GarraNorDemoMsgId.TapAndPinDemoResponse:
                                    var tapAndPinDemoResponse = MessageBaseHelper.UnpackMessage<TapAndPinDemoResponse>(payload.ToArray());
                                    Logger.Info($"RECV Financial Transaction Demo MSGID: {tapAndPinDemoResponse.MessageType} MSEQ: {tapAndPinDemoResponse.MSeq} TSEQ: {tapAndPinDemoResponse.TSeq} Status: {tapAndPinDemoResponse.Status}");
                                    // acknowledge.
                                    var retCodeTapAndPinResponse = GarraNorAckType.Ok;
                                    // Built the same way as the PIN acknowledgement: MSeq and TSeq
                                    // echoed, status Ok, framed by the service for the demo
                                    // endpoint.
                                    var tapAndPinAckDemo = GetPacket(DeviceEndpointType.DemoEndpoint, DemoMessage.CreateTapAndPinResponseAck(tapAndPinDemoResponse.MSeq, tapAndPinDemoResponse.TSeq, (int)retCodeTapAndPinResponse), true);
                                    await SendCommand(deviceAddress, tapAndPinAckDemo);
                                    break;
                                case (int)GarraNorDemoMsgId.CancelDemoTransactionStateAck:
                                    // The cancel acknowledgement is only logged; no reply is sent
                                    // and no state here changes.
                                    var cancelTransactionAck = MessageBaseHelper.UnpackMessage<CancelTransactionAck>(payload.ToArray());
                                    Logger.Info($"RECV Cancel Demo Transaction State ACK MSGID: {cancelTransactionAck.MessageType} MSEQ: {cancelTransactionAck.MSeq} TSEQ: {cancelTransactionAck.TSeq} Status: {cancelTransactionAck.Status}");
                                    break;
                            }
                        } catch (Exception e)
                        {
                            Logger.Error(e.Message ?? "");
                        }
                        break;
                    case DeviceEndpointType.BRIRETOEndpoint:
                        try
                        {
                            switch (messageBase.MessageType)
                            {
                                // Get Discovery Endpoints
                                case (int)GarraNorDiscoveryMsgId.GetDiscoveryEndpointAck:
                                    // On this endpoint discovery acknowledgements are only logged
                                    // by type; the endpoint list is not parsed as it is for the
                                    // discovery endpoint.
                                    var getDiscoveryEndpointAck = MessageBaseHelper.UnpackMessage<GetDiscoveryEndpointAck>(payload.ToArray());
                                    Logger.Info($"RECV Get Discovery Endpoint ACK MSGID: {getDiscoveryEndpointAck.MessageType}");
                                    break;
                                case (int)GarraNorDiscoveryMsgId.GetDiscoveryEndpointVersionAck:
                                    var getDiscoveryEndpointVersionAck = MessageBaseHelper.UnpackMessage<GetDiscoveryEndpointVersionAck>(payload.ToArray());
                                    Logger.Info($"RECV Get Discovery Endpoint with Version ACK MSGID: {getDiscoveryEndpointVersionAck.MessageType} Version: {getDiscoveryEndpointVersionAck.Version}");
                                    break;
                                // Transaction State
                                case (int)GarraNorBRIRETOMsgId.GetTransactionStateAck:
                                    // Logged with the extra Online and Progress fields; no reply
                                    // is sent.
                                    var getTransactionStateAck = MessageBaseHelper.UnpackMessage<GetTransactionStateAck>(payload.ToArray());
                                    Logger.Info($"RECV Get Transaction State ACK MSGID: {getTransactionStateAck.MessageType} MSEQ: {getTransactionStateAck.MSeq} TSEQ: {getTransactionStateAck.TSeq} Status: {getTransactionStateAck.Status} Online: {getTransactionStateAck.Online} Progress: {getTransactionStateAck.Progress}");
                                    break;
                                // Activation
                                case (int)GarraNorBRIRETOMsgId.ActivationAck:
                                    var activationAck = MessageBaseHelper.UnpackMessage<DeviceActivationAck>(payload.ToArray());
                                    Logger.Info($"RECV Device Activation ACK MSGID: {activationAck.MessageType} MSEQ: {activationAck.MSeq} TSEQ: {activationAck.TSeq} Status: {activationAck.Status}");
                                    break;
                                case (int)GarraNorBRIRETOMsgId.ActivationRequest:
                                    // An activation request arrives, and is unpacked, as the
                                    // response type; the ack below echoes its MSeq and TSeq.
                                    var activationRes = MessageBaseHelper.UnpackMessage<DeviceActivationResponse>(payload.ToArray());
                                    Logger.Info($"RECV Device Activation MSGID: {activationRes.MessageType} MSEQ: {activationRes.MSeq} TSEQ: {activationRes.TSeq} Status: {activationRes.Status}");
                                    // NegativeAck can be used in case of error activation response.
                                    var retCodeActivationRes = GarraNorAckType.Ok;
                                    // The status is always Ok, so every activation request is
                                    // acknowledged whatever its own Status field holds.
                                    var activationReqAck = GetPacket(DeviceEndpointType.BRIRETOEndpoint, SerenityMessage.CreateBRIRETODeviceActivationResponseAck(activationRes.MSeq, activationRes.TSeq, (int)retCodeActivationRes), true);
                                    await SendCommand(deviceAddress, activationReqAck);
                                    break;
                                // Credentials: Windows Passwords
                                case (int)GarraNorBRIRETOMsgId.GetWindowsCredentialsAck:
                                    var getWindowsCredentialsAck = MessageBaseHelper.UnpackMessage<GetWindowsCredentialsAck>(payload.ToArray());
                                    Logger.Info($"RECV Get Windows Credentials ACK MSGID: {getWindowsCredentialsAck.MessageType} MSEQ: {getWindowsCredentialsAck.MSeq} TSEQ: {getWindowsCredentialsAck.TSeq} Status: {getWindowsCredentialsAck.Status}");
                                    break;
                                case (int)GarraNorBRIRETOMsgId.GetWindowsCredentialsRequest:
                                    // A credentials request is read with the response type, and an
                                    // Ok ack echoing its sequence numbers is sent back on the BRIRETO
                                    // endpoint.
                                    var getWindowsCredentialsResponse = MessageBaseHelper.UnpackMessage<GetWindowsCredentialsResponse>(payload.ToArray());
                                    Logger.Info($"RECV Get Windows Credentials MSGID: {getWindowsCredentialsResponse.MessageType} MSEQ: {getWindowsCredentialsResponse.MSeq} TSEQ: {getWindowsCredentialsResponse.TSeq} Status: {getWindowsCredentialsResponse.Status}");
                                    var retCodeGetWindowsCredentialsResponse = GarraNorAckType.Ok;
                                    var getWindowsCredentialsResponseAck = GetPacket(DeviceEndpointType.BRIRETOEndpoint, SerenityMessage.CreateGetWindowsCredentialsResponseAck(getWindowsCredentialsResponse.MSeq, getWindowsCredentialsResponse.TSeq, (int)retCodeGetWindowsCredentialsResponse), true);
                                    await SendCommand(deviceAddress, getWindowsCredentialsResponseAck);
                                    break;
                                // Credentials: Windows Passwords Offline mode
                                case (int)GarraNorBRIRETOMsgId.GetOfflineWindowsCredentialsAck:
                                    // The offline acknowledgement is unpacked with the online
                                    // credentials ack type, so both share one layout here.
                                    var getOfflineWindowsCredentialsAck = MessageBaseHelper.UnpackMessage<GetWindowsCredentialsAck>(payload.ToArray());
                                    Logger.Info($"RECV Get Offline Windows Credentials ACK MSGID: {getOfflineWindowsCredentialsAck.MessageType} MSEQ: {getOfflineWindowsCredentialsAck.MSeq} TSEQ: {getOfflineWindowsCredentialsAck.TSeq} Status: {getOfflineWindowsCredentialsAck.Status}");
                                    break;
                                case (int)GarraNorBRIRETOMsgId.GetOfflineWindowsCredentialsRequest:
                                    // The offline request is likewise read with the online
                                    // response type; only the ack builder below differs from the
                                    // online case.
                                    var getOfflineWindowsCredentialsResponse = MessageBaseHelper.UnpackMessage<GetWindowsCredentialsResponse>(payload.ToArray());
                                    Logger.Info($"RECV Get Offline Windows Credentials MSGID: {getOfflineWindowsCredentialsResponse.MessageType} MSEQ: {getOfflineWindowsCredentialsResponse.MSeq} TSEQ: {getOfflineWindowsCredentialsResponse.TSeq} Status: {getOfflineWindowsCredentialsResponse.Status}");
                                    var retCodeGetOfflineWindowsCredentialsResponse = GarraNorAckType.Ok;
                                    var getOfflineWindowsCredentialsAckReply = GetPacket(DeviceEndpointType.BRIRETOEndpoint, SerenityMessage.CreateGetOfflineWindowsCredentialsResponseAck(getOfflineWindowsCredentialsResponse.MSeq, getOfflineWindowsCredentialsResponse.TSeq, (int)retCodeGetOfflineWindowsCredentialsResponse), true);
                                    await SendCommand(deviceAddress, getOfflineWindowsCredentialsAckReply);
                                    break;
                                // Credential(s): OAuth2
                                case (int)GarraNorBRIRETOMsgId.GetOAuth2CredentialsAck:
                                    var getOAuth2CredentialsAck = MessageBaseHelper.UnpackMessage<GetOAuth2CredentialsAck>(payload.ToArray());
                                    Logger.Info($"RECV Get OAuth2 Credentials ACK MSGID: {getOAuth2CredentialsAck.MessageType} MSEQ: {getOAuth2CredentialsAck.MSeq} TSEQ: {getOAuth2CredentialsAck.TSeq} Status: {getOAuth2CredentialsAck.Status}");
                                    break;
                                case (int)GarraNorBRIRETOMsgId.GetOAuth2CredentialsRequest:
                                    // Handled like the Windows credentials request: the OAuth2
                                    // request is logged, then an Ok ack with its MSeq and TSeq is
                                    // sent.
                                    var getOAuth2CredentialsResponse = MessageBaseHelper.UnpackMessage<GetOAuth2CredentialsResponse>(payload.ToArray());
                                    Logger.Info($"RECV Get OAuth2 Credentials MSGID: {getOAuth2CredentialsResponse.MessageType} MSEQ: {getOAuth2CredentialsResponse.MSeq} TSEQ: {getOAuth2CredentialsResponse.TSeq} Status: {getOAuth2CredentialsResponse.Status}");
                                    var retCodeGetOAuth2CredentialsResponse = GarraNorAckType.Ok;
                                    var getOAuth2CredentialsResponseAck = GetPacket(DeviceEndpointType.BRIRETOEndpoint, SerenityMessage.CreateGetOAuth2CredentialsResponseAck(getOAuth2CredentialsResponse.MSeq, getOAuth2CredentialsResponse.TSeq, (int)retCodeGetOAuth2CredentialsResponse), true);
                                    await SendCommand(deviceAddress, getOAuth2CredentialsResponseAck);
                                    break;
                                // Change PIN
                                case (int)GarraNorBRIRETOMsgId.ChangePINAck:
                                    var changePINAck = MessageBaseHelper.UnpackMessage<ChangePINAck>(payload.ToArray());
                                    Logger.Info($"RECV Change PIN ACK MSGID: {changePINAck.MessageType} MSEQ: {changePINAck.MSeq} TSEQ: {changePINAck.TSeq} Status: {changePINAck.Status}");
                                    break;
                                case (int)GarraNorBRIRETOMsgId.ChangePINRequest:
                                    // The change-PIN request gets the same automatic Ok
                                    // acknowledgement, echoing its sequence numbers.
                                    var changePINRes = MessageBaseHelper.UnpackMessage<ChangePINResponse>(payload.ToArray());
                                    Logger.Info($"RECV Change PIN MSGID: {changePINRes.MessageType} MSEQ: {changePINRes.MSeq} TSEQ: {changePINRes.TSeq} Status: {changePINRes.Status}");
                                    var retCodeChangePINRes = GarraNorAckType.Ok;
                                    var changePINReqAck = GetPacket(DeviceEndpointType.BRIRETOEndpoint, SerenityMessage.CreateChangePINResponseAck(changePINRes.MSeq, changePINRes.TSeq, (int)retCodeChangePINRes), true);
                                    await SendCommand(deviceAddress, changePINReqAck);
                                    break;
                                // Cancel Transaction (terminate all other requests).
                                case (int)GarraNorBRIRETOMsgId.CancelTransactionAck:
                                    var cancelTransactionAck = MessageBaseHelper.UnpackMessage<CancelTransactionAck>(payload.ToArray());
                                    // Logged only; nothing here tracks or cancels pending
                                    // requests.
                                    Logger.Info($"RECV Cancel Transaction ACK MSGID: {cancelTransactionAck.MessageType} MSEQ: {cancelTransactionAck.MSeq} TSEQ: {cancelTransactionAck.TSeq} Status: {cancelTransactionAck.Status}");
                                    break;
                                // Set/Get Time
                                case (int)GarraNorBRIRETOMsgId.SetTimeAck:
                                    var setTimeAck = MessageBaseHelper.UnpackMessage<SetTimeAck>(payload.ToArray());
                                    Logger.Info($"RECV Set Time ACK MSGID: {setTimeAck.MessageType} MSEQ: {setTimeAck.MSeq} TSEQ: {setTimeAck.TSeq} Status: {setTimeAck.Status}");
                                    break;
                                case (int)GarraNorBRIRETOMsgId.SetIdleOffTimeAck:
                                    var setIdleOffTimeAck = MessageBaseHelper.UnpackMessage<SetIdleOffTimeAck>(payload.ToArray());
                                    Logger.Info($"RECV Set Idle Off Time ACK MSGID: {setIdleOffTimeAck.MessageType} MSEQ: {setIdleOffTimeAck.MSeq} TSEQ: {setIdleOffTimeAck.TSeq} Status: {setIdleOffTimeAck.Status}");
                                    break;
                                // Get Public Key
                                case (int)GarraNorBRIRETOMsgId.GetPublicKeyAck:
                                    var getPublicKeyAck = MessageBaseHelper.UnpackMessage<GetPublicKeyAck>(payload.ToArray());
                                    // The public key bytes are written to the log as converted by
                                    // Utils.ByteArrayToString.
                                    Logger.Info($"RECV Get Public Key ACK MSGID: {getPublicKeyAck.MessageType} MSEQ: {getPublicKeyAck.MSeq} TSEQ: {getPublicKeyAck.TSeq} Public Key: {Utils.ByteArrayToString(getPublicKeyAck.PublicKey)} Status: {getPublicKeyAck.Status}");
                                    break;
                                // Set Windows Cred.
                                case (int)GarraNorBRIRETOMsgId.SetWindowsCredentialsAck:
                                    var setWindowsCredentialsAck = MessageBaseHelper.UnpackMessage<SetWindowsCredentialsAck>(payload.ToArray());
                                    Logger.Info($"RECV Set Windows Credentials ACK MSGID: {setWindowsCredentialsAck.MessageType} MSEQ: {setWindowsCredentialsAck.MSeq} TSEQ: {setWindowsCredentialsAck.TSeq} Status: {setWindowsCredentialsAck.Status}");
                                    break;
                                case (int)GarraNorBRIRETOMsgId.SetWindowsCredentialsResponse:
                                    // This set-credentials message is a response that still needs
                                    // an ack, unlike the SetWindowsCredentialsAck case above,
                                    // which is only logged.
                                    var setWindowsCredentialsResponse = MessageBaseHelper.UnpackMessage<SetWindowsCredentialsResponse>(payload.ToArray());
                                    Logger.Info($"RECV Set Windows Credentials Response MSGID: {setWindowsCredentialsResponse.MessageType} MSEQ: {setWindowsCredentialsResponse.MSeq} TSEQ: {setWindowsCredentialsResponse.TSeq} Status: {setWindowsCredentialsResponse.Status}");
                                    var retCodeSetWindowsCredentialsResponse = GarraNorAckType.Ok;
                                    var setWindowsCredentialsResponseAck = GetPacket(DeviceEndpointType.BRIRETOEndpoint, SerenityMessage.CreateSetWindowsCredentialsResponseAck(setWindowsCredentialsResponse.MSeq, setWindowsCredentialsResponse.TSeq, (int)retCodeSetWindowsCredentialsResponse), true);
                                    await SendCommand(deviceAddress, setWindowsCredentialsResponseAck);
                                    break;
                                // Card Purchase Transaction
                                case (int)GarraNorBRIRETOMsgId.CardPurchaseTransactionAck:
                                    var cardPurchaseTransactionAck = MessageBaseHelper.UnpackMessage<CardPurchaseTransactionAck>(payload.ToArray());
                                    Logger.Info($"RECV Card Purchase Transaction ACK MSGID: {cardPurchaseTransactionAck.MessageType} MSEQ: {cardPurchaseTransactionAck.MSeq} TSEQ: {cardPurchaseTransactionAck.TSeq} Status: {cardPurchaseTransactionAck.Status}");
                                    break;
                                case (int)GarraNorBRIRETOMsgId.CardPurchaseTransactionRequest:
                                    // Every card purchase request is acknowledged with Ok,
                                    // whatever its own Status holds.
                                    var cardPurchaseTransactionResponse = MessageBaseHelper.UnpackMessage<CardPurchaseTransactionResponse>(payload.ToArray());
                                    Logger.Info($"RECV Card Purchase Transaction MSGID: {cardPurchaseTransactionResponse.MessageType} MSEQ: {cardPurchaseTransactionResponse.MSeq} TSEQ: {cardPurchaseTransactionResponse.TSeq} Status: {cardPurchaseTransactionResponse.Status}");
                                    var retCodeCardPurchaseTransactionResponse = GarraNorAckType.Ok;
                                    var cardPurchaseTransactionResponseAck = GetPacket(DeviceEndpointType.BRIRETOEndpoint, SerenityMessage.CreateCardPurchaseTransactionResponseAck(cardPurchaseTransactionResponse.MSeq, cardPurchaseTransactionResponse.TSeq, (int)retCodeCardPurchaseTransactionResponse), true);
                                    await SendCommand(deviceAddress, cardPurchaseTransactionResponseAck);
                                    break;
                                // Credential Manager
                                case (int)GarraNorBRIRETOMsgId.CMListCredentialsAck:
                                    var cmListCredentialsAck = MessageBaseHelper.UnpackMessage<CMListCredentialsAck>(payload.ToArray());
                                    Logger.Info($"RECV CM List Credentials ACK MSGID: {cmListCredentialsAck.MessageType} MSEQ: {cmListCredentialsAck.MSeq} TSEQ: {cmListCredentialsAck.TSeq} Status: {cmListCredentialsAck.Status}");
                                    break;
                                case (int)GarraNorBRIRETOMsgId.CMListCredentialsRequest:
                                    // The CM list, get, new, set and delete requests below all
                                    // follow one rule: unpack, log, then send an Ok ack echoing
                                    // MSeq and TSeq on the BRIRETO endpoint.
                                    var cmListCredentialsResponse = MessageBaseHelper.UnpackMessage<CMListCredentialsResponse>(payload.ToArray());
                                    Logger.Info($"RECV CM List Credentials MSGID: {cmListCredentialsResponse.MessageType} MSEQ: {cmListCredentialsResponse.MSeq} TSEQ: {cmListCredentialsResponse.TSeq} Status: {cmListCredentialsResponse.Status}");
                                    var retCodeCMListCredentialsResponse = GarraNorAckType.Ok;
                                    var cmListCredentialsReqAck = GetPacket(DeviceEndpointType.BRIRETOEndpoint, SerenityMessage.CreateCMListCredentialsResponseAck(cmListCredentialsResponse.MSeq, cmListCredentialsResponse.TSeq, (int)retCodeCMListCredentialsResponse), true);
                                    await SendCommand(deviceAddress, cmListCredentialsReqAck);
                                    break;
                                case (int)GarraNorBRIRETOMsgId.CMGetCredentialAck:
                                    var cmGetCredentialAck = MessageBaseHelper.UnpackMessage<CMGetCredentialAck>(payload.ToArray());
                                    Logger.Info($"RECV CM Get Credential ACK MSGID: {cmGetCredentialAck.MessageType} MSEQ: {cmGetCredentialAck.MSeq} TSEQ: {cmGetCredentialAck.TSeq} Status: {cmGetCredentialAck.Status}");
                                    break;
                                case (int)GarraNorBRIRETOMsgId.CMGetCredentialRequest:
                                    var cmGetCredentialResponse = MessageBaseHelper.UnpackMessage<CMGetCredentialResponse>(payload.ToArray());
                                    Logger.Info($"RECV CM Get Credential MSGID: {cmGetCredentialResponse.MessageType} MSEQ: {cmGetCredentialResponse.MSeq} TSEQ: {cmGetCredentialResponse.TSeq} Status: {cmGetCredentialResponse.Status}");
                                    var retCodeCMGetCredentialResponse = GarraNorAckType.Ok;
                                    var cmGetCredentialResAck= GetPacket(DeviceEndpointType.BRIRETOEndpoint, SerenityMessage.CreateCMGetCredentialResponseAck(cmGetCredentialResponse.MSeq, cmGetCredentialResponse.TSeq, (int)retCodeCMGetCredentialResponse), true);
                                    await SendCommand(deviceAddress, cmGetCredentialResAck);
                                    break;
                                case (int)GarraNorBRIRETOMsgId.CMNewCredentialAck:
                                    var cmNewCredentialAck = MessageBaseHelper.UnpackMessage<CMNewCredentialAck>(payload.ToArray());
                                    Logger.Info($"RECV CM New Credential ACK MSGID: {cmNewCredentialAck.MessageType} MSEQ: {cmNewCredentialAck.MSeq} TSEQ: {cmNewCredentialAck.TSeq} Status: {cmNewCredentialAck.Status}");
                                    break;
                                case (int)GarraNorBRIRETOMsgId.CMNewCredentialRequest:
                                    var cmNewCredentialResponse = MessageBaseHelper.UnpackMessage<CMNewCredentialResponse>(payload.ToArray());
                                    Logger.Info($"RECV CM New Credential MSGID: {cmNewCredentialResponse.MessageType} MSEQ: {cmNewCredentialResponse.MSeq} TSEQ: {cmNewCredentialResponse.TSeq} Status: {cmNewCredentialResponse.Status}");
                                    var retCodeCMNewCredentialResponse = GarraNorAckType.Ok;
                                    var cmNewCredentialResAck= GetPacket(DeviceEndpointType.BRIRETOEndpoint, SerenityMessage.CreateCMNewCredentialResponseAck(cmNewCredentialResponse.MSeq, cmNewCredentialResponse.TSeq, (int)retCodeCMNewCredentialResponse), true);
                                    await SendCommand(deviceAddress, cmNewCredentialResAck);
                                    break;
                                case (int)GarraNorBRIRETOMsgId.CMSetCredentialAck:
                                    var cmSetCredentialAck= MessageBaseHelper.UnpackMessage<CMSetCredentialAck>(payload.ToArray());
                                    Logger.Info($"RECV CM Set Credential ACK MSGID: {cmSetCredentialAck.MessageType} MSEQ: {cmSetCredentialAck.MSeq} TSEQ: {cmSetCredentialAck.TSeq} Status: {cmSetCredentialAck.Status}");
                                    break;
                                case (int)GarraNorBRIRETOMsgId.CMSetCredentialRequest:
                                    // Same acknowledgement pattern as the other credential manager
                                    // requests.
                                    var cmSetCredentialResponse = MessageBaseHelper.UnpackMessage<CMSetCredentialResponse>(payload.ToArray());
                                    Logger.Info($"RECV CM Set Credential MSGID: {cmSetCredentialResponse.MessageType} MSEQ: {cmSetCredentialResponse.MSeq} TSEQ: {cmSetCredentialResponse.TSeq} Status: {cmSetCredentialResponse.Status}");
                                    var retCodeCMSetCredentialResponse = GarraNorAckType.Ok;
                                    var cmSetCredentialResAck= GetPacket(DeviceEndpointType.BRIRETOEndpoint, SerenityMessage.CreateCMSetCredentialResponseAck(cmSetCredentialResponse.MSeq, cmSetCredentialResponse.TSeq, (int)retCodeCMSetCredentialResponse), true);
                                    await SendCommand(deviceAddress, cmSetCredentialResAck);
                                    break;
                                case (int)GarraNorBRIRETOMsgId.CMDelCredentialAck:
                                    var cmDelCredentialAck = MessageBaseHelper.UnpackMessage<CMDelCredentialAck>(payload.ToArray());
                                    Logger.Info($"RECV CM Del Credential ACK MSGID: {cmDelCredentialAck.MessageType} MSEQ: {cmDelCredentialAck.MSeq} TSEQ: {cmDelCredentialAck.TSeq} Status: {cmDelCredentialAck.Status}");
                                    break;
                                case (int)GarraNorBRIRETOMsgId.CMDelCredentialRequest:
                                    // The last credential manager request; its ack is sent to the
                                    // packet's device like all the others.
                                    var cmDelCredentialResponse = MessageBaseHelper.UnpackMessage<CMDelCredentialResponse>(payload.ToArray());
                                    Logger.Info($"RECV CM Del Credential MSGID: {cmDelCredentialResponse.MessageType} MSEQ: {cmDelCredentialResponse.MSeq} TSEQ: {cmDelCredentialResponse.TSeq} Status: {cmDelCredentialResponse.Status}");
                                    var retCodeCMDelCredentialResponse = GarraNorAckType.Ok;
                                    var cmDelCredentialResAck= GetPacket(DeviceEndpointType.BRIRETOEndpoint, SerenityMessage.CreateCMDelCredentialResponseAck(cmDelCredentialResponse.MSeq, cmDelCredentialResponse.TSeq, (int)retCodeCMDelCredentialResponse), true);
                                    await SendCommand(deviceAddress, cmDelCredentialResAck);
                                    break;
                            }
                        } catch (Exception e)
                        {
                            Logger.Error(e.Message ?? "");
                        }
                        break;
                    case DeviceEndpointType.KeyboardEndpoint:
                        try
                        {
                            // Keyboard-endpoint messages are only logged; nothing on this endpoint
                            // is acknowledged.
                            switch (messageBase.MessageType)
                            {
                                case (int)GarraNorKeyboardMsgId.KeyPressAck:
                                    var keyPressAck = MessageBaseHelper.UnpackMessage<KeyPressAck>(payload.ToArray());
                                    Logger.Info($"RECV KeyPress ACK MSGID: {keyPressAck.MessageType} MSEQ: {keyPressAck.MSeq} Status: {keyPressAck.Status}");
                                    break;
                                case (int)GarraNorKeyboardMsgId.RequestScreenAck:
                                    var requestScreenAck = MessageBaseHelper.UnpackMessage<RequestScreenAck>(payload.ToArray());
                                    // Carries no TSeq, unlike the transaction messages, so only
                                    // MSeq is logged.
                                    Logger.Info($"RECV RequestScreen ACK MSGID: {requestScreenAck.MessageType} MSEQ: {requestScreenAck.MSeq} ScreenName: {requestScreenAck.ScreenName} ScreenMessage: {requestScreenAck.ScreenMessage}");
                                    break;
                                case (int)GarraNorKeyboardMsgId.RequestPowerDetailsAck:
                                    var requestPowerDetailsAck = MessageBaseHelper.UnpackMessage<RequestPowerDetailsAck>(payload.ToArray());
                                    // The 64-bit millisecond timestamp is rebuilt from two 32-bit
                                    // halves. Example: TimestampHigh 1 and TimestampLow 5 give
                                    // 4294967296 + 5 = 4294967301 ms.
                                    var powerRepliesDate = ((ulong) requestPowerDetailsAck.TimestampHigh << 32) | requestPowerDetailsAck.TimestampLow;
                                    // FromUnixTimeMilliseconds throws for values outside its
                                    // supported range, including any value with the top bit set,
                                    // which becomes negative after the cast to long; the catch
                                    // below then logs it and this message line is skipped.
                                    var powerReplyDateTime = DateTimeOffset.FromUnixTimeMilliseconds((long) powerRepliesDate).UtcDateTime;
                                    Logger.Info($"RECV Power Details ACK MSGID: {requestPowerDetailsAck.MessageType} MSEQ: {requestPowerDetailsAck.MSeq} timestamp_ms: {powerRepliesDate} mv: {requestPowerDetailsAck.MV} ma: {requestPowerDetailsAck.MA} soc: {requestPowerDetailsAck.Soc} user_soc: {requestPowerDetailsAck.UserSoc} temperature: {requestPowerDetailsAck.Temperature} charge: {requestPowerDetailsAck.Charge} is_charging: {requestPowerDetailsAck.IsCharging} is_battery_low: {requestPowerDetailsAck.IsBatteryLow} is_power_on: {requestPowerDetailsAck.IsPowerOn}");
                                    break;
                                case (int)GarraNorKeyboardMsgId.RequestDeviceDetailsAck:
                                    var requestDeviceDetailsAck = MessageBaseHelper.UnpackMessage<RequestDeviceDetailsAck>(payload.ToArray());
                                    // Same two-halves timestamp reconstruction and range behaviour
                                    // as the power details case.
                                    var deviceRepliesDate = ((ulong) requestDeviceDetailsAck.TimestampHigh << 32) | requestDeviceDetailsAck.TimestampLow;
                                    var deviceDetailsDateTime = DateTimeOffset.FromUnixTimeMilliseconds((long) deviceRepliesDate).UtcDateTime;
                                    Logger.Info($"RECV Device Details ACK MSGID: {requestDeviceDetailsAck.MessageType} MSEQ: {requestDeviceDetailsAck.MSeq} timestamp_ms: {deviceRepliesDate} terminal_id: {requestDeviceDetailsAck.TerminalId} ble_id: {requestDeviceDetailsAck.BleId} pcb_id: {requestDeviceDetailsAck.PcbId}");
                                    break;
                            }
                        } catch (Exception e)
                        {
                            Logger.Error(e.Message ?? "");
                        }
                        break;
                }
            }
            // Create and notify generic packet event
            var notificationArgs = new PacketReceivedArgs
            {
                DeviceAddress = deviceAddress,
                DeviceEndpointType = deviceEndpointType,
                Payload = payload.ToArray()
            };
            // Raised for every packet that got past the header unpack, after any acknowledgement
            // above has been sent; the payload is a fresh array copied from the list.
            PacketNotification?.Invoke(notificationArgs);
        } catch (Exception e)
        {
            // Catches failures of the header unpack and of PacketNotification handlers, so nothing
            // thrown here reaches the polling loop.
            Logger.Error(e.Message ?? "");
        }
    }
    
    public void StartTransaction()
    {
    }

    public void StopTransaction()
    {
    }
}
