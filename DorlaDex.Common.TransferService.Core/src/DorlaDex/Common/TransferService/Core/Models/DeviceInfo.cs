/*
 * Mutable, serializable record of one device's id, address, name, link type, signal text, pairing
 * and connection flags, count and transaction-ack fields.
 */
using DorlaDex.Common.TransferService.Core.Enum;

namespace DorlaDex.Common.TransferService.Core.Models;

using System;

[Serializable]
public class DeviceInfo
{
    public string Id { get; set; }

    public ulong Address { get; set; }

    public string Name { get; set; }

    public CommsType CommsType { get; set; }

    public string SignalStrength { get; set; }

    public bool IsPaired { get; set; }
    public bool IsAdvertising { get; set; }
    public bool IsConnectable { get; set; }

    public bool IsConnected { get; set; }

    public double SecondsLastUpdated { get; set; }

    public int Count { get; set; }

    /// <summary>
    /// Both ack fields start at -1, so a value that was never set differs from a real zero.
    /// </summary>
    public int TransactionAckStatus { get; set; } = -1;
    public int TransactionAckProgress { get; set; } = -1;
}
