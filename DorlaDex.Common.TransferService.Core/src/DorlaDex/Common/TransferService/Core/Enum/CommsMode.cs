/*
 * Auto is zero, so an unset CommsMode field defaults to BLE with NFC fallback.
 */
namespace DorlaDex.Common.TransferService.Core.Enum
{
    /// <summary>
    /// Overall comms mode.
    /// AUTO = BLE first with NFC fallback. BLE = BLE only.
    /// NFC = NFC only, skip BLE discovery entirely.
    /// </summary>
    public enum CommsMode
    {
        Auto = 0,
        BLE = 1,
        NFC = 2,
    }
}
