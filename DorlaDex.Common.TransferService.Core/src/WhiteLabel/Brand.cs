/*
 * Names for the remote-desktop channel and the event log source; the other end of the channel must
 * use the same name.
 */
namespace WhiteLabel
{
    /// <summary>
    /// Brand constants
    /// </summary>
    internal static class Brand
    {
        public const string RdpChannelName = "KkSerVC";
        public const string EventLogSource = "TorsarexCredentialProviderService";
    }
}
