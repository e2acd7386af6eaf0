/*
 * Maps the three impedance steps to driver levels held in settable properties, and reads or writes
 * the level through a new CMediaDriverAPICOMClass on each call. A device counts as supported when
 * its FilterName contains the headphone marker. The driver is addressed by the topology filter
 * name that GetTopoFilterName derives from FilterName.
 */
using AudioDeviceManager;
using CMediaDriverAPICOMDllLib;
using ProductInfos;

namespace Common
{
    // Headphone impedance of a C-Media output, set on the topology filter beside the headphone wave filter
    public class CMediaImpedanceController : IImpedanceController
    {
        private AudioDevice _audioDevice;

        /// <summary>
        /// GetImpedance tests low, then medium, then high, so if two levels are set equal the first
        /// step wins; a level that matches none reads as Unknown.
        /// </summary>
        public int LowImpedanceLevel { get; set; } = 0;
        public int MediumImpedanceLevel { get; set; } = 1;
        public int HighImpedanceLevel { get; set; } = 2;

        public CMediaImpedanceController(AudioDevice audioDevice)
        {
            _audioDevice = audioDevice;
        }

        public bool IsImpedanceSupported()
        {
            return _audioDevice.FilterName != null && _audioDevice.FilterName.Contains(CMediaImpedanceControllerInfos.g_strHp);
        }

        public EAudioDeviceImpedance GetImpedance()
        {
            if (!IsImpedanceSupported())
            {
                return EAudioDeviceImpedance.kImpedanceUnknown;
            }

            int level;
            new CMediaDriverAPICOMClass().GetHeadphoneImpedance(GetTopoFilterName(), out level);
            if (level == LowImpedanceLevel)
            {
                return EAudioDeviceImpedance.kImpedanceLow;
            }
            if (level == MediumImpedanceLevel)
            {
                return EAudioDeviceImpedance.kImpedanceMedium;
            }
            if (level == HighImpedanceLevel)
            {
                return EAudioDeviceImpedance.kImpedanceHigh;
            }
            return EAudioDeviceImpedance.kImpedanceUnknown;
        }

        public void SetImpedance(EAudioDeviceImpedance impedance)
        {
            int level;
            switch (impedance)
            {
                case EAudioDeviceImpedance.kImpedanceLow:
                    level = LowImpedanceLevel;
                    break;
                case EAudioDeviceImpedance.kImpedanceMedium:
                    level = MediumImpedanceLevel;
                    break;
                case EAudioDeviceImpedance.kImpedanceHigh:
                    level = HighImpedanceLevel;
                    break;
                // Unknown, or any value outside the three steps, sets nothing.
                default:
                    return;
            }

            if (IsImpedanceSupported())
            {
                new CMediaDriverAPICOMClass().SetHeadphoneImpedance(GetTopoFilterName(), level);
            }
        }

        // Named as MainWindow names it for the terminal type
        private string GetTopoFilterName()
        {
            string filterName = _audioDevice.FilterName;
            // A leading brace drops the first four characters, and the rest up to and including
            // the last backslash is kept. For "{ab}dev\x\wave", start is 4 and the result is
            // "dev\x\" followed by g_strTopo.
            int start = filterName[0].Equals('{') ? 4 : 0;
            return filterName.Substring(start, filterName.LastIndexOf("\\") + 1 - start) + CMediaImpedanceControllerInfos.g_strTopo;
        }
    }
}
