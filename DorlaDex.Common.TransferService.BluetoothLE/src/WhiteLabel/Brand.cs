/*
 * Supplies compile-time constant names for the event-log source and the remote-desktop virtual
 * channel, which stay fixed until rebuilt.
 */
namespace WhiteLabel;
internal static class Brand
{
    /// <summary>
    /// Suggested windows event source name
    /// </summary>
    public const string EventLogSource = "TorsarexCredentialProviderService";


    /// <summary>
    /// What the virtual channel is called
    /// </summary>
    public const string RdpChannelName = "KkSerVC";
}
