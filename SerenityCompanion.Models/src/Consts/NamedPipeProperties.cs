/*
 * Holds the service and client named-pipe names and a connection timeout as shared static values.
 */
namespace SerenityCompanion.Models.Consts
{
    public static class NamedPipeProperties
    {
        public static string ServicePipeName = "SerenityCompanionPipeService";
        public static string ClientPipeName = "SerenityCompanionPipeClient";
        public static int ConnectionTimeout = 500;
    }
}
