/*
 * Holds constants for a GUID-format device property key string, a theme name and a radar support
 * flag.
 */
using ProductInfos;
namespace ProductInfos
{
    static internal class UISonicStudioSCInfos
    {
        public const string g_sProductDevicePropertyKey = "833c3b6E-9227-11e4-b4a9-0800200c9a66";

        public const string g_sUISonicStudioSCTheme = "BriveriaStrixTheme";

        public const bool g_bSupportSonicRadar = true;
    }

}
