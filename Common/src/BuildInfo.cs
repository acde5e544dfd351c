/*
 * Compile-time constants naming the build configuration and assembly version strings.
 */
namespace Common
{
    public class BuildInfo
    {
        /// <summary>
        /// As const fields, referencing assemblies embed these values when they compile.
        /// </summary>
        public const string Configuration = "RELEASE";
        public const string AssemblyVersion = "1.0.148.0";
        public const string AssemblyFileVersion = "1.0.148.0";
    }
}
