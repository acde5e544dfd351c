/*
 * Names the kinds of event reported about a device: send-task outcomes, received data and status,
 * connection and access changes, session state, messages, time-outs and BRIRETO requests.
 */
using System;

namespace DorlaDex.Common.TransferService.Core.Enum
{
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so inserting or reordering one
    /// renumbers all that follow.
    /// </summary>
    public enum NotificationType
    {
        SendDataTaskException,
        SendDataTaskCompleted,
        SendDataTaskCanceled,
        DataReceived,
        SendStatusTaskException,
        SendStatusTaskCompleted,
        SendStatusTaskCanceled,
        StatusReceived,
        DeviceConnectionUnknownError,
        DeviceAccessException,
        DeviceAccessDenied,
        DeviceAccessFailed,
        DeviceConnected,
        DeviceDisconnected,
        DevicePairingRemoved,
        DeviceSessionStatusActive,
        DeviceSessionStatusClosed,
        DisplayMessage,
        TimeOut,
        Canceled,
        BRIRETORequest,
    }
}
