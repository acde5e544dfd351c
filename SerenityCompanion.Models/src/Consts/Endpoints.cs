#region

using System.Text.Json;

#endregion

namespace SerenityCompanion.Models.Consts;

/// <summary>
///     Constants for building API endpoints.
/// </summary>
public static class Endpoints
{
    /// <summary>The Windows service name this companion registers as.</summary>
    public static string SerenityCompanionServiceName = "TorsarexCompanion";
    /// <summary>The base uri for the Serenity Companion service (loopback; not publicly reachable).</summary>
    public static string SerenityCompanionBaseUri = "https://localhost:5395/";
}
