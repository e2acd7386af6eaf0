namespace ProductInfos
{
    /// <summary>
    /// ProductCore constantes.
    /// </summary>
    static internal class UIAppMixerProductInfos
    {
        /// <summary>
        /// Being const, its value is compiled into every reader, so changing it means rebuilding
        /// them.
        /// </summary>
        public const bool g_bEnableInternalSpeakers = false;
    }
}
