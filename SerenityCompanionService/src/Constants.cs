/*
 * Compile-time string constants: markers for a test environment, plus a registry subkey and the
 * value names for the last selected device.
 */
namespace SerenityCompanionService
{

	static class Constants
    {
        public static class EnvironmentSettings
        {
            public const string TestDomain = "test.local";
            public const string TestConfig = ".development"; // lowercase only
        }

        public static class Settings
        {
            public const string RegistrySubKey = @"SOFTWARE\DorlaDex Systems\Serenity Login";

            /// <summary>
            /// Each value name equals its own member name through nameof.
            /// </summary>
            public const string LastSelectedGarraNorAddress = nameof(LastSelectedGarraNorAddress);
            public const string LastSelectedGarraNorName = nameof(LastSelectedGarraNorName);
        }
    }

}
