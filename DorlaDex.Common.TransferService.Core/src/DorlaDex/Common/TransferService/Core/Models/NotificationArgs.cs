/*
 * Event payload whose NotificationType says what happened, with optional fields for an exception,
 * raw bytes, text, JSON with its command, NFC reader state, and the device address and endpoint
 * involved.
 */
using DorlaDex.Common.TransferService.Core.Enum;

namespace DorlaDex.Common.TransferService.Core.Models;

using System;

public class NotificationArgs
{
    public Exception Exception { get; set; }

    /// <summary>
    /// The class of this event.
    /// </summary>
    public NotificationType NotificationType { get; set; }

    public ulong DeviceAddress { get; set; }

    public DeviceEndpointType DeviceEndpointType { get; set; }

    public byte[] Data { get; set; }

    public string Text { get; set; }

    public string Json { get; set; }

    public string JsonCommand { get; set; }

    public NFCReaderStateType NFCReaderStateType { get; set; }

    /// <summary>
    /// An extra flag carried with the event.
    /// </summary>
    public bool ExtraData { get; set; }
}
