/*
 * Kinds of notification the transfer service raises. They cover send and status tasks, received
 * data, NFC reader and polling changes, device connection and session changes, time-outs and BRIRETO
 * requests. No member has an explicit value, so each takes its position counting from zero:
 * SendDataTaskException is 0 and DeviceUnresponsive, the last, is 28.
 */
using System;


/// <summary>
/// Defines the various types of notifications.
/// </summary>
namespace DorlaDex.Common.TransferService.Core.Enum
{
    /// <summary>
    /// Inserting a member anywhere but the end shifts the number of every member after it, which
    /// changes any integer value stored or compared elsewhere; new kinds belong after
    /// DeviceUnresponsive.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>Send Data Task Exception</summary>
        SendDataTaskException,
        /// <summary>Send Data Task Completed</summary>
        SendDataTaskCompleted,
        /// <summary>Send Data Task Canceled</summary>
        SendDataTaskCanceled,
        DataReceived,
        JsonReceived,
        APDUReceived,
        NFCStateChanged,
        NFCPollingStarted,
        NFCPollingEnded,
        /// <summary>Send Status Task Exception</summary>
        SendStatusTaskException,
        /// <summary>Send Status Task Completed</summary>
        SendStatusTaskCompleted,
        /// <summary>Send Status Task Canceled</summary>
        SendStatusTaskCanceled,
        /// <summary>Status register value received</summary>
        StatusReceived,
        /// <summary>Unknown device connection error</summary>
        DeviceConnectionUnknownError,
        /// <summary>Device connection security error</summary>
        DeviceAccessException,
        /// <summary>Device connection access error</summary>
        DeviceAccessDenied,
        DeviceAccessFailed,
        DeviceConnected,
        DeviceDisconnected,
        DevicePairingRemoved,
        DeviceInvalidated,
        DeviceLinkIdle,
        DeviceSessionStatusActive,
        DeviceSessionStatusClosed,
        DisplayMessage,
        TimeOut,
        Canceled,
        BRIRETORequest,
        /// <summary>
        /// The device is no longer responding on a connection that had been healthy.
        /// </summary>
        DeviceUnresponsive,
        AfterReconnectFailed,
        CommandCharacteristicNotificationReceived,
        ConfigureCharacteristicFailure,
        ConfigureServiceForNotificationsFailure,
        ConnectionFailed,
        ConnectionIdle,
        ConnectionParametersStale,
        DataSent,
        DeviceComingOnline,
        DeviceGoingOffline,
        Error,
        Exception,
        GotDeviceData,
        LinkIdleReleased,
        ReceivedFromDevice,
        SendDataDeviceNotConnected,
        SendStatusDeviceNotConnected,
        SessionInvalidated,
        StatusSent,
        UnknownFailure,
        UnknownStatusFailure,
        WriteClientComplete,
        SendFailed,
        Connected = DeviceConnected,
        Disconnected = DeviceDisconnected,
        ConnectionTimeout = TimeOut,
        NFCPresent = NFCStateChanged,
        NFCPolling = NFCPollingStarted,
        NFCPollingStopped = NFCPollingEnded,
        CardUnresponsive = DeviceUnresponsive,
    }
}
