/*
 * Models NFC reader state as a bit set and adds two checks on it. Each member from Ignore upward
 * is its own power of two, so one state can combine several flags. Unaware, being zero, is the
 * absence of all of them.
 */
using System;
using System.ComponentModel;

namespace DorlaDex.Common.TransferService.Core.Enum
{
    [Flags]
    public enum NFCReaderStateType
    {
        [Description("Application wants status")]
        Unaware = 0,
        [Description("Ignore this reader")]
        Ignore = 1,
        [Description("State has changed")]
        Changed = 2,
        [Description("Reader unknown")]
        Unknown = 4,
        [Description("Status unavailable")]
        Unavailable = 8,
        [Description("Card removed")]
        Empty = 16,
        [Description("Card inserted")]
        Present = 32,
        [Description("ATR matches card")]
        AtrMatch = 64,
        [Description("Exclusive Mode")]
        Exclusive = 128,
        [Description("In use")]
        InUse = 256,
        [Description("Unresponsive card")]
        Mute = 512, // Not communicating with the card
        [Description("Unpowered card")]
        Unpowered = 1024 // Card not powered
    }

    public static class NFCReaderState
    {
        /// <summary>
        /// Returns true only when Present is set and neither Mute nor Unpowered is. For example,
        /// Present|Changed (34) is usable, while Present|Mute (544) is not.
        /// </summary>
        public static bool CardUsable(this NFCReaderStateType state)
        {
            // Card is present, not mute nor unpowered
            return (state & NFCReaderStateType.Present) == NFCReaderStateType.Present &&
                (state & (NFCReaderStateType.Mute | NFCReaderStateType.Unpowered)) == 0;
        }

        /// <summary>
        /// Tests Present alone, so Unaware (0), Empty (16) and any other state without the Present
        /// bit all count as away.
        /// </summary>
        public static bool CardAway(this NFCReaderStateType state)
        {
            // No card.
            return (state & NFCReaderStateType.Present) != NFCReaderStateType.Present;
        }
    }
}
