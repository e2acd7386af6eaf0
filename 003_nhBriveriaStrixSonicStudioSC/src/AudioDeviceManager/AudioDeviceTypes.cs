/*
 * Device kinds, impedance steps, and the interface through which a device's headphone impedance is
 * queried and set.
 */
namespace AudioDeviceManager
{
    // Windows' EndpointFormFactor numbers, then Nahimic's form factor overrides
    public enum EAudioDeviceType
    {
        Speakers = 1,
        LineLevel = 2,
        Headphones = 3,
        Microphone = 4,
        UnknownFormFactor = 10,
        /// <summary>
        /// Numbering continues from 10: InternalSpeakers is 11, through HiFiSpeakers at 14.
        /// </summary>
        InternalSpeakers,
        InternalMicrophone,
        HiFiHeadphones,
        HiFiSpeakers
    }

    public enum EAudioDeviceImpedance
    {
        /// <summary>
        /// Value 0, which is the enum's default.
        /// </summary>
        kImpedanceUnknown,
        kImpedanceLow,
        kImpedanceMedium,
        kImpedanceHigh
    }

    public interface IImpedanceController
    {
        bool IsImpedanceSupported();
        EAudioDeviceImpedance GetImpedance();
        void SetImpedance(EAudioDeviceImpedance impedance);
    }
}
