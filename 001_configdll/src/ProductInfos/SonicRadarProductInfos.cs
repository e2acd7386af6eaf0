namespace ProductInfos
{
    /// <summary>
    /// SonicRadar core constantes.
    /// </summary>
    internal static class SonicRadarInfos
    {
        /// <summary>
        /// This is the same text as UISonicStudioSCInfos.g_sUISonicStudioSCTheme, but the two are
        /// set separately.
        /// </summary>
        public const string g_sSonicRadarTheme = "BriveriaStrixTheme";
    }

}
