/*
 * Holds brand-specific strings as compile-time constants, which are inlined at each use site, plus
 * one origin array built once at type initialization by splitting a comma-joined string.
 */
#region

using System.Text.Json;

#endregion

namespace WhiteLabel;

/// <summary>
///     Single source of truth for every brand-specific string in the companion. Flipping the brand = edit this
///     file (or replace with a code-generated equivalent) and regenerate; no code anywhere else should carry a
///     literal value that differs between brands.
/// </summary>
internal static class Brand
{
    /// <summary>Installer UI, Start Menu, Add/Remove Programs display name.</summary>
    public const string ProductName = "Torsarex Companion";

    public const string ServiceId = "TorsarexCompanion";
    public const string AgentId = "TorsarexCompanionAgent";
    public const string RegistrySubKey = @"SOFTWARE\Torsarex\Torsarex Companion";
    public const string RegistrySubKeyCert = @"SOFTWARE\Torsarex\Torsarex Companion Cert";
    /// <summary>
    /// The Global prefix puts the named mutex in the machine-wide namespace, so it is seen across
    /// user sessions.
    /// </summary>
    public const string MutexName = @"Global\TorsarexCompanion";
    public const string LogSubPath = @"Torsarex\Torsarex Companion\Logs";

    public const string DeviceName = "Torsarex Card";

    /// <summary>Brand-named variant of the "Searching for devices..." text.</summary>
    public const string ScanningForDevicesMessage = "Scanning for Torsarex Cards...";

    /// <summary>
    /// Written as an X.509 distinguished name, unlike the plain display names below.
    /// </summary>
    public const string RootCaSubjectName = "CN=Torsarex Companion Root CA";
    public const string RootCaFriendlyName = "Torsarex Companion Root CA";
    public const string ServerCertFriendlyName = "Torsarex Companion Localhost";

    /// <summary>
    /// Six origins; RemoveEmptyEntries drops blanks from stray commas, but entries are not trimmed,
    /// so a space after a comma stays part of that origin.
    /// </summary>
    public static readonly string[] WebOrigins =
        "https://test-dorladex.test.local,https://verovm-kc-testvm.ad.dorladex.com.au,https://api.dorladex.online,https://localhost:44350,https://localhost,http://localhost:6006"
            .Split(',', StringSplitOptions.RemoveEmptyEntries);
}
