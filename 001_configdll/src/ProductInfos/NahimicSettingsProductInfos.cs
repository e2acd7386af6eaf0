/*
 * Holds compile-time string constants for the settings assembly's product name and version. The
 * combined version is the major, minor and patch strings joined with dots.
 */
using System.Windows.Interop;

namespace ProductInfos
{
    static class NahimicSettingsAssemblyInfos
    {
		public const string g_sAssemblyProduct             = "nhBriveriaStrix";
		public const string g_sAssemblyVersionMajor        =              "1";
		public const string g_sAssemblyVersionMinor        =              "1";
		public const string g_sAssemblyVersionPatch        =             "22";
		public const string g_sAssemblyVersion             =          "1.1.22";

    }
}
