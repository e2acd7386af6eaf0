/*
 * Holds the UI's feature switches as static flags, each starting at a built-in default. Initialize
 * reads an XML document embedded in the assembly and overwrites only the flags it finds with a
 * true or false value, so a failed load, a wrong root element or a bad value leaves the defaults
 * in place. The getters return the current flags and reflect the file only after Initialize has
 * run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UISonicStudioSC
{
    class AppInfo
    {
        // Xml File
        private const String AppIniFile = "UISonicStudioSC.UISonicStudioSC.xml";

        // Customized Settings
        static bool boolRequestDelayNoSupportedDevicePrompt = true;
        static bool boolSupportDynamicRenderDeviceList = false;
        static bool boolSupportCaptureDeviceSelection = true;
        static bool boolSupportCMediaImpedance = true;
        static bool boolSupportROGControl = false;
        static bool boolUseROG71DevicePanel = false;
        static bool boolUsePhoebusCMediaImpedance = false;

        /// <summary>
        /// Calling it again rereads the file and reapplies its values over the current flags.
        /// </summary>
        public static void Initialize()
        {
            LoadCustomization();
        }

        public static bool RequestDelayNoSupportedDevicePrompt()
        {
            return boolRequestDelayNoSupportedDevicePrompt;
        }

        public static bool SupportDynamicRenderDeviceList()
        {
            return boolSupportDynamicRenderDeviceList;
        }
        public static bool SupportCaptureDeviceSelection()
        {
            return boolSupportCaptureDeviceSelection;
        }

        public static bool SupportCMediaImpedance()
        {
            return boolSupportCMediaImpedance;
        }
        public static bool SupportROGControl()
        {
            return boolSupportROGControl;
        }

        public static bool UseROG71DevicePanel()
        {
            return boolUseROG71DevicePanel;
        }

        public static bool UsePhoebusCMediaImpedance()
        {
            return boolUsePhoebusCMediaImpedance;
        }

        /// <summary>
        /// Walks every Settings child of the root, then each of its child elements and each of
        /// their attributes, treating the attribute name as a flag name. Elements are handled in
        /// document order, so a later occurrence of the same attribute overrides an earlier one.
        /// </summary>
        private static void LoadCustomization()
        {
            // The attribute table and child list are created before the call, so rootElem has
            // non-null collections going into LoadXmlFile.
            XmlParserUtil.XMLElementInfo rootElem = new XmlParserUtil.XMLElementInfo();
            rootElem.Attributes = new Hashtable();
            rootElem.ElementList = new List<XmlParserUtil.XMLElementInfo>();
            Assembly _assembly = Assembly.GetExecutingAssembly();
            bool bLoad = XmlParserUtil.LoadXmlFile(_assembly.GetManifestResourceStream(AppIniFile), ref rootElem);
            // Unless the load succeeds and the root element is UISonicStudioSC, no flag changes.
            if (bLoad && rootElem.Key == "UISonicStudioSC")
            {
                for (int i = 0; i < rootElem.ElementList.Count; i++)
                {
                    if (rootElem.ElementList[i].Key == "Settings")
                    {
                        List<XmlParserUtil.XMLElementInfo> settingElemList = rootElem.ElementList[i].ElementList;

                        for (int j = 0; j < settingElemList.Count; j++)
                        {
                            foreach (DictionaryEntry settingAttrib in settingElemList[j].Attributes)
                            {
                                // Values that aren't true or false in some letter case give null
                                // and are skipped, e.g. supportrogcontrol="yes" keeps the default.
                                bool? booleanValue = ConvertStringToBool((string)settingAttrib.Value);
                                if (booleanValue.HasValue)
                                {
                                    // Keys must equal these lowercase names exactly because the
                                    // string switch is case-sensitive; any other key is ignored.
                                    switch ((string)settingAttrib.Key)
                                    {
                                        case "requestdelaynosupporteddeviceprompt":
                                            boolRequestDelayNoSupportedDevicePrompt = booleanValue.Value;
                                            break;
                                        case "supportdynamicrenderdevicelist":
                                            boolSupportDynamicRenderDeviceList = booleanValue.Value;
                                            break;
                                        case "supportcapturedeviceselection":
                                            boolSupportCaptureDeviceSelection = booleanValue.Value;
                                            break;
                                        case "supportcmediaimpedance":
                                            boolSupportCMediaImpedance = booleanValue.Value;
                                            break;
                                        case "supportrogcontrol":
                                            boolSupportROGControl = booleanValue.Value;
                                            break;
                                        case "userog71devicepanel":
                                            boolUseROG71DevicePanel = booleanValue.Value;
                                            break;
                                        case "usephoebuscmediaimpedance":
                                            boolUsePhoebusCMediaImpedance = booleanValue.Value;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Lower-cases first so True and TRUE count as true; any other text gives null, letting the
        /// caller tell "not a boolean" apart from false.
        /// </summary>
        private static bool? ConvertStringToBool(string AStrValue)
        {
            AStrValue = AStrValue.ToLower();
            if (AStrValue == "true")
            {
                return true;
            }
            else if (AStrValue == "false")
            {
                return false;
            }
            return null;
        }
    }
}
