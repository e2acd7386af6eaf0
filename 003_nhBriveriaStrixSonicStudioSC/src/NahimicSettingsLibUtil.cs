/*
 * Wraps the Nahimic settings COM library in static helpers that read or write one global setting
 * per call. Every method creates a new NSSimpleControl, opens the store and then the named setting
 * before touching it, so no handle is kept between calls. Any exception is swallowed: getters then
 * return false or 0 and setters silently do nothing, so callers cannot tell a failure from a real
 * false or zero.
 */
using System;
using NahimicSettingsControlLib;

namespace UISonicStudioSC
{
    class NahimicSettingsLibUtil
    {
        /// <summary>
        /// Returns false both when the setting is off and when opening or reading it fails.
        /// </summary>
        public static bool GetGlobalStoreBoolState(ENahimicSetting ANahimicSetting)
        {
            INSStore nsStore;
            INSSetting nsSetting;
            bool boolState = false;
            try
            {
                NSSimpleControl simpleControl = new NSSimpleControl();
                simpleControl.OpenStore(out nsStore);
                nsStore.OpenSetting(ANahimicSetting, out nsSetting);
                nsSetting.GetBoolSetting(out boolState);
            }
            catch
            {
                // do nothing
            }
            return boolState;
        }
        /// <summary>
        /// Failures are not reported, so the caller cannot assume the write took effect.
        /// </summary>
        public static void SetGlobalStoreBoolState(ENahimicSetting ANahimicSetting, bool ABoolState)
        {
            try
            {
                INSStore nsStore;
                INSSetting nsSetting;
                NSSimpleControl simpleControl = new NSSimpleControl();
                simpleControl.OpenStore(out nsStore);
                nsStore.OpenSetting(ANahimicSetting, out nsSetting);
                nsSetting.SetBoolSetting(ABoolState);
            }
            catch
            {
                // do nothing
            }
        }
        /// <summary>
        /// Reads the setting's default through GetBoolTraits rather than its current value; false
        /// on failure.
        /// </summary>
        public static bool GetGlobalStoreDefaultBoolState(ENahimicSetting ANahimicSetting)
        {
            INSStore nsStore;
            INSSetting nsSetting;
            bool boolState = false;
            try
            {
                NSSimpleControl simpleControl = new NSSimpleControl();
                simpleControl.OpenStore(out nsStore);
                nsStore.OpenSetting(ANahimicSetting, out nsSetting);
                nsSetting.GetBoolTraits(out boolState);
            }
            catch
            {
                // do nothing
            }
            return boolState;
        }
        /// <summary>
        /// Returns 0 when the store or setting cannot be opened, which looks the same as a stored
        /// 0.
        /// </summary>
        public static float GetGlobalStoreFloatValue(ENahimicSetting ANahimicSetting)
        {
            INSStore nsStore;
            INSSetting nsSetting;
            float floatValue = 0;
            try
            {
                NSSimpleControl simpleControl = new NSSimpleControl();
                simpleControl.OpenStore(out nsStore);
                nsStore.OpenSetting(ANahimicSetting, out nsSetting);
                nsSetting.GetFloatSetting(out floatValue);
            }
            catch
            {
                // do nothing
            }
            return floatValue;
        }
        /// <summary>
        /// Writes the value as given; no range check against the setting's min and max is made
        /// here.
        /// </summary>
        public static void SetGlobalStoreFloatValue(ENahimicSetting ANahimicSetting, float AFloatValue)
        {
            try
            {
                INSStore nsStore;
                INSSetting nsSetting;
                NSSimpleControl simpleControl = new NSSimpleControl();
                simpleControl.OpenStore(out nsStore);
                nsStore.OpenSetting(ANahimicSetting, out nsSetting);
                nsSetting.SetFloatSetting(AFloatValue);
            }
            catch
            {
                // do nothing
            }
        }
        /// <summary>
        /// GetFloatTraits also yields the allowed min and max, but only the default is returned; 0
        /// on failure.
        /// </summary>
        public static Single GetGlobalStoreDefaultFloatValue(ENahimicSetting ANahimicSetting)
        {
            INSStore nsStore;
            INSSetting nsSetting;
            float defaultFloatValue = 0;
            float floatMin = 0;
            float floatMax = 0;
            try
            {
                NSSimpleControl simpleControl = new NSSimpleControl();
                simpleControl.OpenStore(out nsStore);
                nsStore.OpenSetting(ANahimicSetting, out nsSetting);
                nsSetting.GetFloatTraits(out defaultFloatValue, out floatMin, out floatMax);
            }
            catch
            {
                // do nothing
            }
            return defaultFloatValue;
        }
    }
}
