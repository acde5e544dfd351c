/*
 * Two discovery modes, with Offline as 0 and Online as 1.
 */
namespace TransferService.Core.Enum
{
    public enum DiscoveryEndpointType
    {
        Offline = 0,
        Online = 1,
    }
}
