/*
 * Holds three compile-time string constants, named for topology, speaker and headphone. Callers
 * receive copies fixed at their own compile time.
 */
namespace ProductInfos
{
    /// <summary>
    /// ProductCore constantes.
    /// </summary>
    static internal class CMediaImpedanceControllerInfos
    {
        public const string g_strTopo = "globaltopo";
        public const string g_strSpk = "spkout00wave";
        public const string g_strHp = "hpout00wave";

    }
}
