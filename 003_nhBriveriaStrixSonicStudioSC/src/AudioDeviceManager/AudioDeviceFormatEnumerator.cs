/*
 * Finds which PCM formats an audio device accepts in exclusive mode and answers narrowing
 * questions about them. The constructor maps the requested channel counts and bit depths onto
 * internal configs, probes every channel × sample rate × bit depth combination once through the
 * device's AudioClient, and stores only the accepted formats. The Get methods then filter that
 * stored list by optional constraints, so a caller can narrow choices one dimension at a time, and
 * GetSupportedFormat picks a concrete format that ConvertWaveFormatExtensible turns into the
 * native struct. A request for 24 bits matches both a packed 24-bit container and a 32-bit
 * container holding 24 valid bits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using AudioDeviceManagerLib;

namespace AudioDeviceManager
{
    public class AudioDeviceFormatEnumerator
    {
        /// <summary>
        /// Bit-depth variants that get probed; 24Over32 is 24 valid bits carried in a 32-bit
        /// container.
        /// </summary>
        enum EBitRateConfig { kBitRateConfig_16 = 0, kBitRateConfig_24, kBitRateConfig_24Over32 }

        /// <summary>
        /// Channel layouts that get probed; the two 5.1 variants differ only in channel mask, and
        /// Unknown is never produced by the request mapping.
        /// </summary>
        enum EChannelConfig { kChannelConfig_20 = 0, kChannelConfig_40, kChannelConfig_51, kChannelConfig_51Side, kChannelConfig_71, kChannelConfig_Unknown }

        private AudioDevice _audioDevice;
        /// <summary>
        /// Accepted formats in probe order; filled once by the constructor and only read
        /// afterwards, so the Get methods return values in this order.
        /// </summary>
        private List<WaveFormatExtensible> _supportedAudioFormats = new List<WaveFormatExtensible>();

        public AudioDeviceFormatEnumerator(AudioDevice device, List<int> requestedChannelConfigs, List<int> requestedSampleRates, List<int> requestedBitRates)
        {
            _audioDevice = device;
            InitializeSupportedAudioFormats(requestedChannelConfigs, requestedSampleRates, requestedBitRates);
        }

        /// <summary>
        /// Example: channels {2,6}, rates {44100,48000}, bits {16,24} become 3 channel configs and
        /// 3 bit configs, so 3 × 2 × 3 = 18 IsFormatSupported probes.
        /// </summary>
        private void InitializeSupportedAudioFormats(List<int> requestedChannelConfigs, List<int> requestedSampleRates, List<int> requestedBitRates)
        {
            _supportedAudioFormats.Clear();

            #region Prepare Audio Format Lists
            /* ---- PREPARE AUDIO FORMAT LISTS ---- */

            // Channel Configs
            List<EChannelConfig> requestedChannelConfigList = new List<EChannelConfig>();
            // Counts other than 2, 4, 6 and 8 are dropped silently; 6 becomes two layouts so both
            // 5.1 masks are probed.
            foreach (int requestedChannelConfig in requestedChannelConfigs)
            {
                switch (requestedChannelConfig)
                {
                    case 2:
                        requestedChannelConfigList.Add(EChannelConfig.kChannelConfig_20);
                        break;
                    case 4:
                        requestedChannelConfigList.Add(EChannelConfig.kChannelConfig_40);
                        break;
                    case 6:
                        requestedChannelConfigList.Add(EChannelConfig.kChannelConfig_51);
                        requestedChannelConfigList.Add(EChannelConfig.kChannelConfig_51Side);
                        break;
                    case 8:
                        requestedChannelConfigList.Add(EChannelConfig.kChannelConfig_71);
                        break;
                    default:
                        break;
                }
            }

            // BitRates
            List<EBitRateConfig> requestedBitRateList = new List<EBitRateConfig>();
            // Only 16 and 24 are recognised; 24 expands to a packed 24-bit entry and a 32-bit
            // container entry, the packed one first.
            foreach (int requestedBitRate in requestedBitRates)
            {
                switch (requestedBitRate)
                {
                    case 16:
                        requestedBitRateList.Add(EBitRateConfig.kBitRateConfig_16);
                        break;
                    case 24:
                        requestedBitRateList.Add(EBitRateConfig.kBitRateConfig_24);
                        requestedBitRateList.Add(EBitRateConfig.kBitRateConfig_24Over32);
                        break;
                    default:
                        break;
                }
            }

            /* ----------------------------------- */
            #endregion

            using AudioClient myAudioClient = _audioDevice.GetMMDevice().AudioClient;
            // Channel config is the outer loop, so stored formats are grouped by layout, then
            // sample rate, then bit depth; an empty list in any dimension leaves no formats at
            // all.
            foreach (EChannelConfig channelConfig in requestedChannelConfigList)
            {
                int channelCount = GetChannelCount(channelConfig);
                int channelMask = GetChannelMask(channelConfig);

                // Sample rates are used exactly as given, with no mapping or filtering.
                foreach (int sampleRate in requestedSampleRates)
                {
                    foreach (EBitRateConfig bitRate in requestedBitRateList)
                    {
                        int bitsPerSample = GetBitsPerSample(bitRate);
                        int validBitsPerSample = GetValidBitsPerSample(bitRate);

                        WaveFormatExtensible newWaveFormat = WaveFormatExtensible.Create(sampleRate, bitsPerSample, validBitsPerSample, channelCount, channelMask);

                        // Only the exclusive-mode answer is checked.
                        Boolean bIsSupported = myAudioClient.IsFormatSupported(AudioClientShareMode.Exclusive, newWaveFormat);
                        if (bIsSupported)
                        {
                            _supportedAudioFormats.Add(newWaveFormat);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for Unknown, which the request mapping never creates.
        /// </summary>
        private static int GetChannelCount(EChannelConfig channelConfig)
        {
            int channelCount = 0;
            switch (channelConfig)
            {
                case EChannelConfig.kChannelConfig_20:
                    channelCount = 2;
                    break;

                case EChannelConfig.kChannelConfig_40:
                    channelCount = 4;
                    break;

                case EChannelConfig.kChannelConfig_51:
                case EChannelConfig.kChannelConfig_51Side:
                    channelCount = 6;
                    break;

                case EChannelConfig.kChannelConfig_71:
                    channelCount = 8;
                    break;
            }
            return channelCount;
        }

        /// <summary>
        /// Fixed channel mask per layout, passed to WaveFormatExtensible.Create; the two 5.1
        /// variants share 6 channels but carry different masks, and any unmatched config falls back
        /// to the 2.0 mask.
        /// </summary>
        private static int GetChannelMask(EChannelConfig channelConfig)
        {
            int channelMask = 0;
            switch (channelConfig)
            {
                case EChannelConfig.kChannelConfig_71:
                    channelMask = 1599;
                    break;
                case EChannelConfig.kChannelConfig_51:
                    channelMask = 63;
                    break;
                case EChannelConfig.kChannelConfig_51Side:
                    channelMask = 1551;
                    break;
                case EChannelConfig.kChannelConfig_40:
                    channelMask = 51;
                    break;
                case EChannelConfig.kChannelConfig_20:
                    channelMask = 3;
                    break;
                default:
                    channelMask = 3;
                    break;
            }
            return channelMask;
        }

        /// <summary>
        /// Container size in bits; the 24Over32 variant reports 32 here while GetValidBitsPerSample
        /// reports 24 for it.
        /// </summary>
        private static int GetBitsPerSample(EBitRateConfig bitRate)
        {
            int bitsPerSample = 0;
            switch (bitRate)
            {
                case EBitRateConfig.kBitRateConfig_16:
                    bitsPerSample = 16;
                    break;
                case EBitRateConfig.kBitRateConfig_24:
                    bitsPerSample = 24;
                    break;
                case EBitRateConfig.kBitRateConfig_24Over32:
                    bitsPerSample = 32;
                    break;
            }
            return bitsPerSample;
        }

        private static int GetValidBitsPerSample(EBitRateConfig bitRate)
        {
            int validBitsPerSample = 0;
            switch (bitRate)
            {
                case EBitRateConfig.kBitRateConfig_16:
                    validBitsPerSample = 16;
                    break;
                case EBitRateConfig.kBitRateConfig_24:
                case EBitRateConfig.kBitRateConfig_24Over32:
                    validBitsPerSample = 24;
                    break;
            }
            return validBitsPerSample;
        }

        /// <summary>
        /// Distinct channel counts among stored formats that match the given rate and bit depth,
        /// where null means any. Both 5.1 layouts report 6, so 6 appears only once.
        /// </summary>
        public List<int> GetChannelConfigs(int? requestedSampleRate, int? requestedBitRate)
        {
            List<int> channelConfigs = new List<int>();
            foreach (WaveFormatExtensible format in _supportedAudioFormats)
            {
                Boolean sampleRateMatch = requestedSampleRate.HasValue ? requestedSampleRate == format.SampleRate : true;
                Boolean bitRateMatch = requestedBitRate.HasValue ? requestedBitRate == format.BitsPerSample : true;
                // 24 stands for both 24-bit variants, so a 32-bit container with 24 valid bits
                // also counts as a match when the exact size differs.
                if (!bitRateMatch && requestedBitRate == 24)
                {
                    bitRateMatch = (format.BitsPerSample == 32 && format.ValidBitsPerSample == 24);
                }
                int formatChannelCount = format.Channels;
                if (sampleRateMatch && bitRateMatch)
                {
                    if (!channelConfigs.Contains(formatChannelCount))
                    {
                        channelConfigs.Add(formatChannelCount);
                    }
                }
            }
            return channelConfigs;
        }

        /// <summary>
        /// Same filtering as GetChannelConfigs, but collecting sample rates keyed by channel count
        /// and bit depth.
        /// </summary>
        public List<int> GetSampleRates(int? requestedChannelConfig, int? requestedBitRate)
        {
            List<int> sampleRates = new List<int>();
            foreach (WaveFormatExtensible format in _supportedAudioFormats)
            {
                Boolean channelConfigMatch = requestedChannelConfig.HasValue ? requestedChannelConfig == format.Channels : true;
                Boolean bitRateMatch = requestedBitRate.HasValue ? requestedBitRate == format.BitsPerSample : true;
                if (!bitRateMatch && requestedBitRate == 24)
                {
                    bitRateMatch = (format.BitsPerSample == 32 && format.ValidBitsPerSample == 24);
                }
                int formatSampleRate = format.SampleRate;
                if (channelConfigMatch && bitRateMatch)
                {
                    if (!sampleRates.Contains(formatSampleRate))
                    {
                        sampleRates.Add(formatSampleRate);
                    }
                }
            }
            return sampleRates;
        }

        /// <summary>
        /// Reports depths as users see them: a 32-bit container with 24 valid bits is listed as 24,
        /// so when both 24-bit variants are supported, 24 appears once.
        /// </summary>
        public List<int> GetBitRates(int? requestedChannelConfig, int? requestedSampleRate)
        {
            List<int> bitRates = new List<int>();
            foreach (WaveFormatExtensible format in _supportedAudioFormats)
            {
                Boolean channelConfigMatch = requestedChannelConfig.HasValue ? requestedChannelConfig == format.Channels : true;
                Boolean sampleRateMatch = requestedSampleRate.HasValue ? requestedSampleRate == format.SampleRate : true;
                int formatBitRate = format.BitsPerSample;
                if (formatBitRate == 32 && format.ValidBitsPerSample == 24)
                {
                    formatBitRate = 24;
                }
                if (channelConfigMatch && sampleRateMatch)
                {
                    if (!bitRates.Contains(formatBitRate))
                    {
                        bitRates.Add(formatBitRate);
                    }
                }
            }
            return bitRates;
        }

        /// <summary>
        /// Returns the first stored format matching all three values, in probe order, or null when
        /// none does; for 6 channels this prefers the 5.1 mask over 5.1 side, and for 24 bits the
        /// packed container over the 32-bit one.
        /// </summary>
        public WaveFormatExtensible GetSupportedFormat(int channelCount, int sampleRate, int bitRate)
        {
            foreach (WaveFormatExtensible format in _supportedAudioFormats)
            {
                Boolean isChannelCountMatch = format.Channels == channelCount;
                Boolean isSampleRateMatch = format.SampleRate == sampleRate;
                Boolean isBitRateMatch = format.BitsPerSample == bitRate;
                if (!isBitRateMatch && bitRate == 24)
                {
                    isBitRateMatch = (format.BitsPerSample == 32 && format.ValidBitsPerSample == 24);
                }
                if (isChannelCountMatch && isSampleRateMatch && isBitRateMatch)
                {
                    return format;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the format into the native struct and derives the size fields from the container
        /// size, not the valid bits. Example: 8 channels, 32-bit container, 48000 Hz gives
        /// nBlockAlign 8 × 32 / 8 = 32 bytes and nAvgBytesPerSec 48000 × 32 = 1,536,000.
        /// </summary>
        public static WAVEFORMATEXTENSIBLE ConvertWaveFormatExtensible(WaveFormatExtensible format)
        {
            int channelCount = format.Channels;
            int channelMask = format.ChannelMask;
            int sampleRate = format.SampleRate;
            int bitRate = format.BitsPerSample;
            int validBitRate = format.ValidBitsPerSample;

            WAVEFORMATEXTENSIBLE wfe = new WAVEFORMATEXTENSIBLE();
            wfe.cbSize = 22;
            wfe.wValidBitsPerSample = (ushort)validBitRate;
            wfe.wBitsPerSample = (ushort)bitRate;
            wfe.nSamplesPerSec = (uint)sampleRate;
            wfe.nChannels = (ushort)channelCount;
            wfe.dwChannelMask = (uint)channelMask;
            // The multiply happens before the integer division, so 2 channels × 24 bits gives 48 /
            // 8 = 6 bytes.
            wfe.nBlockAlign = (ushort)(wfe.nChannels * wfe.wBitsPerSample / 8);        
            wfe.nAvgBytesPerSec = wfe.nSamplesPerSec * wfe.nBlockAlign;

            wfe.wFormatTag = 0xFFFE;
            wfe.SubFormat = new Guid("00000001-0000-0010-8000-00AA00389B71");
            return wfe;
        }
    }
}
