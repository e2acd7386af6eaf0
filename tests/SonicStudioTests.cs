/*
 * Tests parts of the Sonic Studio UI that run without audio hardware. These are the customisation
 * XML embedded in the program and the AppInfo flags read from it, XmlParserUtil's failure cases,
 * and private hardware-id parsers reached by reflection. The rest cover converting a wave format
 * to the driver's struct, the C-Media impedance controller keyed by filter name, and unknown
 * global settings. Only the second class reads the shared Nahimic store, so only that class joins
 * the "NS" collection.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using AudioDeviceManager;
using Common;
using NahimicSettingsControlLib;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using UISonicStudioSC;
using Xunit;

namespace Tests
{
    public class SonicStudioTests
    {
        /// <summary>
        /// Asserts that the load worked, so a missing or unreadable resource fails the test here
        /// rather than later.
        /// </summary>
        private static XmlParserUtil.XMLElementInfo LoadXml(Stream stream)
        {
            XmlParserUtil.XMLElementInfo root = new XmlParserUtil.XMLElementInfo();
            Assert.True(XmlParserUtil.LoadXmlFile(stream, ref root));
            return root;
        }

        [Fact]
        public void AppInfoTakesTheShippedCustomisation()
        {
            Assembly program = typeof(AppInfo).Assembly;
            // GetManifestResourceStream takes the full resource name, namespace prefix included; a
            // wrong name gives null, which the loader rejects.
            XmlParserUtil.XMLElementInfo root = LoadXml(program.GetManifestResourceStream("UISonicStudioSC.UISonicStudioSC.xml"));
            Hashtable flags = new Hashtable();
            // Single needs exactly one Settings element. The attributes of all its children go
            // into one table, where Hashtable.Add throws on a repeated flag and bool.Parse throws
            // on anything but true or false.
            foreach (XmlParserUtil.XMLElementInfo element in root.ElementList.Single(e => e.Key == "Settings").ElementList)
            {
                foreach (DictionaryEntry flag in element.Attributes)
                {
                    flags.Add(flag.Key, bool.Parse((string)flag.Value));
                }
            }

            // Initialize runs before the getters, which the test expects to match the shipped
            // flags one by one.
            AppInfo.Initialize();

            Assert.Equal("UISonicStudioSC", root.Key);
            // There are seven flags, one for each getter checked below, so an added or dropped
            // flag fails here.
            Assert.Equal(7, flags.Count);
            Assert.Equal(flags["requestdelaynosupporteddeviceprompt"], AppInfo.RequestDelayNoSupportedDevicePrompt());
            Assert.Equal(flags["supportdynamicrenderdevicelist"], AppInfo.SupportDynamicRenderDeviceList());
            Assert.Equal(flags["supportcapturedeviceselection"], AppInfo.SupportCaptureDeviceSelection());
            Assert.Equal(flags["supportcmediaimpedance"], AppInfo.SupportCMediaImpedance());
            Assert.Equal(flags["supportrogcontrol"], AppInfo.SupportROGControl());
            Assert.Equal(flags["userog71devicepanel"], AppInfo.UseROG71DevicePanel());
            Assert.Equal(flags["usephoebuscmediaimpedance"], AppInfo.UsePhoebusCMediaImpedance());
        }

        [Fact]
        public void XmlParserFailsOnMissingOrBrokenFile()
        {
            XmlParserUtil.XMLElementInfo root = new XmlParserUtil.XMLElementInfo();

            // A null stream and mismatched tags both return false instead of throwing.
            Assert.False(XmlParserUtil.LoadXmlFile(null, ref root));
            Assert.False(XmlParserUtil.LoadXmlFile(new MemoryStream(Encoding.UTF8.GetBytes("<a><b></a>")), ref root));
        }

        private static string CallVersionInfo(string method, string hardwareId)
        {
            // The parsers are private static methods found by name; if one is renamed, GetMethod
            // yields null and the Invoke call throws.
            return (string)typeof(DynamicVersionInfo).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { hardwareId });
        }

        /// <summary>
        /// The four digits after REV_ become the version, 0105 giving v1.05, with or without a
        /// trailing interface part; with no REV_ the text is "- NA -".
        /// </summary>
        [Theory]
        [InlineData(@"USB\VID_0B05&PID_180C&REV_0105&MI_00", "v1.05")]
        [InlineData(@"USB\VID_0B05&PID_180C&REV_0112", "v1.12")]
        [InlineData(@"USB\VID_0B05&PID_180C", "- NA -")]
        public void FirmwareVersionComesFromTheRevision(string hardwareId, string version)
        {
            Assert.Equal(version, CallVersionInfo("ExtractFWVersion", hardwareId));
        }

        /// <summary>
        /// The four characters after PID_ are the product id, and a missing PID_ gives an empty
        /// string.
        /// </summary>
        [Theory]
        [InlineData(@"USB\VID_0B05&PID_180C&REV_0105", "180C")]
        [InlineData(@"USB\VID_0B05&REV_0105", "")]
        public void ProductIdComesFromThePid(string hardwareId, string productId)
        {
            Assert.Equal(productId, CallVersionInfo("ExtractProductID", hardwareId));
        }

        [Fact]
        public void WaveFormatConvertsToTheDriverForm()
        {
            // For 8 channels in 32-bit containers, the expected block align is 8 x 32 / 8 = 32
            // bytes and bytes per second 96000 x 32 = 3,072,000, with the extensible tag 0xFFFE
            // and 22 extra bytes.
            AudioDeviceManagerLib.WAVEFORMATEXTENSIBLE wfe = AudioDeviceFormatEnumerator.ConvertWaveFormatExtensible(WaveFormatExtensible.Create(96000, 32, 24, 8, 0x63F));

            Assert.Equal(0xFFFE, wfe.wFormatTag);
            Assert.Equal(22, wfe.cbSize);
            Assert.Equal(8, wfe.nChannels);
            Assert.Equal(0x63Fu, wfe.dwChannelMask);
            Assert.Equal(96000u, wfe.nSamplesPerSec);
            Assert.Equal(32, wfe.wBitsPerSample);
            Assert.Equal(24, wfe.wValidBitsPerSample);
            Assert.Equal(32, wfe.nBlockAlign);
            Assert.Equal(96000u * 32, wfe.nAvgBytesPerSec);
            Assert.Equal(new Guid("00000001-0000-0010-8000-00AA00389B71"), wfe.SubFormat);
        }

        // An AudioDevice without its Core Audio endpoint, which Linux doesn't have: the controller only reads its filter name
        private static CMediaImpedanceController ImpedanceController(string filterName)
        {
            // GetUninitializedObject runs no constructor, so every field but FilterName stays null
            // or zero.
            AudioDevice device = (AudioDevice)RuntimeHelpers.GetUninitializedObject(typeof(AudioDevice));
            device.FilterName = filterName;
            return new CMediaImpedanceController(device);
        }

        [Fact]
        public void HeadphoneImpedanceIsSetOnTheTopologyFilter()
        {
            // Both names hold the same hpout00wave path on card a, one with a {1}. prefix and one
            // with a GUID and index after it.
            CMediaImpedanceController headphones = ImpedanceController(@"{1}.\\?\usb#vid_0b05&pid_180c#a\hpout00wave");
            CMediaImpedanceController phoebus = ImpedanceController(@"\\?\usb#vid_0b05&pid_180c#a\hpout00wave,{28A4FF4D-3157-48A6-9D24-9C4D16D06452},0000");
            // Phoebus gets its own level values for low, medium and high.
            phoebus.LowImpedanceLevel = 0;
            phoebus.MediumImpedanceLevel = 10;
            phoebus.HighImpedanceLevel = 20;

            // Writing high through the headphone controller reads back as high there.
            headphones.SetImpedance(EAudioDeviceImpedance.kImpedanceHigh);
            Assert.True(headphones.IsImpedanceSupported());
            Assert.Equal(EAudioDeviceImpedance.kImpedanceHigh, headphones.GetImpedance());
            // Same card, same topology filter: level 2 is none of Phoebus' levels
            Assert.Equal(EAudioDeviceImpedance.kImpedanceUnknown, phoebus.GetImpedance());

            // Medium writes level 10, which this controller maps back to medium.
            phoebus.SetImpedance(EAudioDeviceImpedance.kImpedanceMedium);
            Assert.Equal(EAudioDeviceImpedance.kImpedanceMedium, phoebus.GetImpedance());
        }

        [Fact]
        public void SpeakersHaveNoImpedance()
        {
            // These are speaker and headphone outputs on card b. Setting the speakers must not
            // touch the headphones' medium level, and both speakers and a null filter name report
            // no impedance support.
            CMediaImpedanceController speakers = ImpedanceController(@"{1}.\\?\usb#vid_0b05&pid_180c#b\spkout00wave");
            CMediaImpedanceController headphones = ImpedanceController(@"{1}.\\?\usb#vid_0b05&pid_180c#b\hpout00wave");
            headphones.SetImpedance(EAudioDeviceImpedance.kImpedanceMedium);

            speakers.SetImpedance(EAudioDeviceImpedance.kImpedanceHigh);

            Assert.False(speakers.IsImpedanceSupported());
            Assert.False(ImpedanceController(null).IsImpedanceSupported());
            Assert.Equal(EAudioDeviceImpedance.kImpedanceUnknown, speakers.GetImpedance());
            Assert.Equal(EAudioDeviceImpedance.kImpedanceMedium, headphones.GetImpedance());
        }
    }

    /// <summary>
    /// This class reads the shared global store, so it joins the "NS" collection and never runs
    /// alongside the other tests there.
    /// </summary>
    [Collection("NS")]
    public class SonicStudioGlobalSettingsTests
    {
        [Fact]
        public void UnknownSettingReadsFalseAndZero()
        {
            // Reading cNSettingNone from the global store gives false and 0 rather than throwing.
            Assert.False(NahimicSettingsLibUtil.GetGlobalStoreBoolState(ENahimicSetting.cNSettingNone));
            Assert.Equal(0f, NahimicSettingsLibUtil.GetGlobalStoreFloatValue(ENahimicSetting.cNSettingNone));
        }
    }
}
