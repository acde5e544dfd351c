/*
 * Selects the offline or online discovery endpoint, stored as an int with 0 for offline.
 */
namespace TransferService.Core.Enum
{
    public enum DiscoveryEndpointType : int
    {
        Offline = 0,
        Online = 1,
        Local = Offline,
    }
}
