// Stand-in for AudioApplicationDataCOMDllLib, the sound card driver's COM library that tells the audio
// effects which kind of application the next stream belongs to. Kept in memory: no driver here.
namespace AudioApplicationDataCOMDllLib
{
    public enum EAudioApplicationType
    {
        Default,
        Media,
        Communication,
    }

    public class AudioApplicationDataCOM
    {
        private static EAudioApplicationType? s_forcedType;

        public void SetForcedApplicationType(EAudioApplicationType type) { s_forcedType = type; }
        public void SetNoForcedApplicationType() { s_forcedType = null; }
    }
}
