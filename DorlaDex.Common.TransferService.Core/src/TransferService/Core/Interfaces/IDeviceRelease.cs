/*
 * Releases a device by its 64-bit address and reports the outcome as a bool.
 */
namespace TransferService.Core.Interfaces
{
    public interface IDeviceRelease
    {
        bool ReleaseDevice(ulong deviceAddress);
    }
}
