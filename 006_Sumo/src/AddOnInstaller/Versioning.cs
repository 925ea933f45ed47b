/*
 * Holds a settable, process-wide registry version string, null until it is assigned.
 */
namespace AddOnInstaller {
    static class Constants {
        internal class Versioning {
            public static string RegistryVersion { get; set; }
        }
    }
}
