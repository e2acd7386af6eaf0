// Stand-in for NahimicSettingsControlLib, the sound card driver's COM type library for the Nahimic
// audio settings (global store, profiles, applications, notifications). The driver can't be had here:
// this keeps every setting in memory, one state shared by every NSControl instance.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace NahimicSettingsControlLib
{
    public enum ENahimicSetting
    {
        cNSettingNone = 0,
        kMicRealtimePreview,
        kSetting_SonicMapper_Bands_Displacement_Coefficient,
        NS_D_SPEAKER_VUMETER,
        ENS_GET_MANUAL_DEVICE_ID_ON_DISTRIBUTION_PROCESS_ID,
        ENS_SWITCH_MANUAL_DEVICE_ID_ON_PROCESS_ID,
        ENahimicAPI2_SoundTheaterReverb_ReverbPresetLabel,
        ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_GUEST_MODE,
        ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_VERY_HEAVYBASS_MODE,
        ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_MUSIC_MODE,
        ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_MOVIE_MODE,
        ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_GAMING_MODE,
        ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_LIVE_MODE,
        ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_VOICE_MODE,
        ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_CUSTOM_MODE,
        ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_MOBILEGAMING_MODE,
        ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_HEARINGASSIST,
        KS_EQ_TYPE_NUMBERBANDS,
        KS_EQ_TYPE_CEILING,
        KS_EQ_TYPE_FREQUENCYBAND1,
        KS_EQ_TYPE_FREQUENCYBAND2,
        KS_EQ_TYPE_FREQUENCYBAND3,
        KS_EQ_TYPE_FREQUENCYBAND4,
        KS_EQ_TYPE_FREQUENCYBAND5,
        KS_EQ_TYPE_FREQUENCYBAND6,
        KS_EQ_TYPE_FREQUENCYBAND7,
        KS_EQ_TYPE_FREQUENCYBAND8,
        KS_EQ_TYPE_FREQUENCYBAND9,
        KS_EQ_TYPE_FREQUENCYBAND10,
        NS_PARAM_ID_SA_SPEAKER_ANGLE_FL,
        NS_PARAM_ID_SA_SPEAKER_ANGLE_FR,
        NS_PARAM_ID_SA_SPEAKER_ANGLE_FC,
        NS_PARAM_ID_SA_SPEAKER_ANGLE_LFE,
        NS_PARAM_ID_SA_SPEAKER_ANGLE_RL,
        NS_PARAM_ID_SA_SPEAKER_ANGLE_RR,
        NS_PARAM_ID_SA_SPEAKER_ANGLE_SL,
        NS_PARAM_ID_SA_SPEAKER_ANGLE_SR,
        MFX_VIS_CHANNEL_FL7_1 = NS_PARAM_ID_SA_SPEAKER_ANGLE_FL,
        MFX_VIS_CHANNEL_FR7_1 = NS_PARAM_ID_SA_SPEAKER_ANGLE_FR,
        MFX_VIS_CHANNEL_C7_1 = NS_PARAM_ID_SA_SPEAKER_ANGLE_FC,
        MFX_VIS_CHANNEL_SUBWOOFER7_1 = NS_PARAM_ID_SA_SPEAKER_ANGLE_LFE,
        MFX_VIS_CHANNEL_RL7_1 = NS_PARAM_ID_SA_SPEAKER_ANGLE_RL,
        MFX_VIS_CHANNEL_RR7_1 = NS_PARAM_ID_SA_SPEAKER_ANGLE_RR,
        MFX_VIS_CHANNEL_SL7_1 = NS_PARAM_ID_SA_SPEAKER_ANGLE_SL,
        MFX_VIS_CHANNEL_SR7_1 = NS_PARAM_ID_SA_SPEAKER_ANGLE_SR,
        MFX_VIS_CHANNEL_FL2_0,
        MFX_VIS_CHANNEL_FR2_0,
        MFX_VIS_CHANNEL_FL5_1,
        MFX_VIS_CHANNEL_FR5_1,
        MFX_VIS_CHANNEL_C5_1,
        MFX_VIS_CHANNEL_SUBWOOFER5_1,
        MFX_VIS_CHANNEL_RL5_1,
        MFX_VIS_CHANNEL_RR5_1,
        // Sonic Studio's effects (profile), microphone effects and plug-ins (global): each a state and, where it has one, a level.
        kEQState,
        kBassBoostState,
        kBassBoostLevel,
        kVoiceClarityState,
        kVoiceClarityLevel,
        kCompressorState,
        kCompressorLevel,
        kVirtualSurroundState,
        kUpmixState,
        kReverbState,
        kReverbLevel,
        kNoiseGateState,
        kNoiseGateLevel,
        kPerfectVoiceState,
        kPerfectVoiceLevel,
        kMicENCState,
        kMicBeamFormingState,
        kSonicRadarState,
        // The reverb preset that NahimicSettingsReverbComboBox selects.
        ENS_LAST,
    }

    public enum ENahimicSettingType
    {
        cNSettingTypeNone = 0,
        NS_ST_BOOL = 1,
        ENAHIMIC_SETTING_BOOL = 1,
        KS_SETTING_BOOL = 1,
        ENS_SETTING_TYPE_BOOL = 1,
        cNSettingValueTypeBoolean = 1,
        NS_ST_FLOAT = 2,
        KS_SETTING_FLOAT = 2,
        ENS_SETTING_TYPE_FLOAT = 2,
        NS_ST_LONG = 3,
        ENS_SETTING_TYPE_INT64 = 3,
        cNSettingValueTypeInteger = 3,
        NS_ST_STRING = 4,
        cNSettingValueTypeString = 4,
        cNSettingValueTypeString_Hexa = 5,
        cNSettingValueTypeFloat_Array = 6,
        KS_SETTING_FLOAT_TITANHEXNAHIMICRESTORING = 7,
    }

    public enum ENahimicSettingSource
    {
        cNSettingSourceNone,
        cNSettingSourceApplication,
        cNSettingSourceProfile,
        cNSettingSourceDevice,
        cNSettingSourceAuto,
    }

    public enum ENahimicSettingClass
    {
        cNSettingClassNone,
    }

    public enum ENahimicSettingDevice
    {
        cNSettingDeviceNotAssigned,
        cNSettingDeviceNone,
        cNSettingDeviceRender,
        cNSettingDeviceCapture,
        Global = cNSettingDeviceNone,
    }

    public enum ENahimicFormFactorOverride
    {
        eNFFManual,
        eFormFactorSpeakers,
        eFormFactorHeadphones,
        eFormFactorInternalSpeakers,
        eFormFactorMicrophone,
        eFormFactorInternalMicrophone,
        eFormFactorHiFiHeadphones,
        eFormFactorHiFiSpeakers,
    }

    public struct FltArray
    {
        public float[] afArray;
        public int nCount;
    }

    public interface INSNotificationClient
    {
        void GlobalSettingChanged(ENahimicSetting value);
        void GlobalStreamListChanged();
        void ApplicationAdded(Guid appId);
        void ApplicationRemoved(Guid appId);
        void ApplicationChanged(Guid appId);
        void ApplicationSettingChanged(Guid appId, ENahimicSetting value);
        void ApplicationStreamListChanged(Guid appId);
        void ProfileAdded(Guid profileId);
        void ProfileRemoved(Guid profileId);
        void ProfileChanged(Guid profileId);
        void ProfileSettingChanged(Guid profileId, ENahimicSetting value);
    }

    public interface INSSetting
    {
        void GetSetting(ref ENahimicSetting setting);
        void GetType(ref ENahimicSettingType type);
        void GetState(ref bool state);
        void GetClass(ref ENahimicSettingClass settingClass);
        void GetDevice(ref ENahimicSettingDevice device);
        void GetBoolSetting(out bool value);
        void SetBoolSetting(bool value);
        void GetFloatSetting(out float value);
        void SetFloatSetting(float value);
        void GetLongSetting(out int value);
        void SetLongSetting(int value);
        void GetStringSetting(out string value);
        void SetStringSetting(string value);
        void SetFltArraySetting(FltArray value);
        void GetBoolTraits(out bool defaultValue);
        void GetFloatTraits(out float defaultValue, out float min, out float max);
        void GetLongTraits(out int defaultValue, out int min, out int max);
        void CanBeReset(ref bool canBeReset);
        void Reset();
    }

    public interface INSStore
    {
        void OpenSetting(ENahimicSetting setting, out INSSetting nsSetting);
        void GetSettingCount(out int count);
        void GetSetting(int index, ref INSSetting nsSetting);
        void ExportToFile(string path);
        void ImportFromFile(string path);
    }

    public interface INSProfile
    {
        void GetId(ref Guid id);
        void GetName(out string name);
        void SetName(string name);
        void OpenStore(ref INSStore store);
        void CanBeDeleted(ref bool canBeDeleted);
        void CanBeReset(ref bool canBeReset);
        void Reset();
        void GetEqPresetCount(ref int count);
        void GetEqPresetName(int index, ref string name);
        void SetCurrentEqPreset(string name);
        void GetCurrentEqPreset(out string name);
    }

    public interface INSApplication
    {
        void GetId(ref Guid id);
        void OpenStore(ref INSStore store);
        void GetProfile(out INSProfile profile);
        void SetProfile(INSProfile profile);
    }

    public interface INSControl
    {
        void OpenStore(out INSStore store);
        void OpenDefaultProfile(out INSProfile profile);
        void OpenProfile(Guid id, out INSProfile profile);
        void GetProfileCount(ref int count);
        void GetProfile(int index, ref INSProfile profile);
        void DuplicateProfile(Guid id, out INSProfile copy);
        void RemoveProfile(INSProfile profile);
        void OpenDefaultApplication(out INSApplication application);
        void OpenApplication(string name, ref INSApplication application);
        void GetSettingSource(ENahimicSetting setting, ref ENahimicSettingSource source);
        void RegisterNotificationClient(ref INSNotificationClient client);
        void UnregisterNotificationClient(ref INSNotificationClient client);
        void GetVUMeterEnergy(ENahimicSetting setting, ENahimicSettingDevice device, ref float energy);
        void GetNahimicFormFactorOverride(string deviceId, ref ENahimicFormFactorOverride formFactor);
    }

    // What the driver knows of a setting: where it lives, its default (whose type is the setting's type), its range.
    internal class NSSettingDef
    {
        public ENahimicSettingSource Source;
        public object Default;
        public object Min;
        public object Max;

        public ENahimicSettingType Type
        {
            get
            {
                if (Default is bool) return ENahimicSettingType.NS_ST_BOOL;
                if (Default is float) return ENahimicSettingType.NS_ST_FLOAT;
                if (Default is int) return ENahimicSettingType.NS_ST_LONG;
                if (Default is string) return ENahimicSettingType.NS_ST_STRING;
                return ENahimicSettingType.cNSettingValueTypeFloat_Array;
            }
        }
    }

    internal class NSSetting : INSSetting
    {
        private readonly NSStore _store;
        private readonly ENahimicSetting _setting;
        private readonly NSSettingDef _def;
        internal object Value;

        public NSSetting(NSStore store, ENahimicSetting setting)
        {
            _store = store;
            _setting = setting;
            _def = NSControl.Def(setting);
            Value = _def.Default;
        }

        internal void Set(object value)
        {
            if (Equals(Value, value))
            {
                return;
            }
            Value = value;
            _store.Changed(_setting);
        }

        public void GetSetting(ref ENahimicSetting setting) { setting = _setting; }
        public void GetType(ref ENahimicSettingType type) { type = _def.Type; }
        /// <summary>
        /// This stub answers the same for every setting (state true, class none, device none),
        /// where the driver's library reports each setting's own values.
        /// </summary>
        public void GetState(ref bool state) { state = true; }
        public void GetClass(ref ENahimicSettingClass settingClass) { settingClass = ENahimicSettingClass.cNSettingClassNone; }
        public void GetDevice(ref ENahimicSettingDevice device) { device = ENahimicSettingDevice.cNSettingDeviceNone; }
        public void GetBoolSetting(out bool value) { value = (bool)Value; }
        public void SetBoolSetting(bool value) { Set(value); }
        public void GetFloatSetting(out float value) { value = (float)Value; }
        public void SetFloatSetting(float value) { Set(Math.Min(Math.Max(value, (float)_def.Min), (float)_def.Max)); }
        public void GetLongSetting(out int value) { value = (int)Value; }
        public void SetLongSetting(int value) { Set(Math.Min(Math.Max(value, (int)_def.Min), (int)_def.Max)); }
        public void GetStringSetting(out string value) { value = (string)Value; }
        public void SetStringSetting(string value) { Set(value); }
        public void SetFltArraySetting(FltArray value) { Set(value.afArray.Take(value.nCount).ToArray()); }
        public void GetBoolTraits(out bool defaultValue) { defaultValue = (bool)_def.Default; }
        public void GetFloatTraits(out float defaultValue, out float min, out float max)
        {
            defaultValue = (float)_def.Default;
            min = (float)_def.Min;
            max = (float)_def.Max;
        }
        public void GetLongTraits(out int defaultValue, out int min, out int max)
        {
            defaultValue = (int)_def.Default;
            min = (int)_def.Min;
            max = (int)_def.Max;
        }
        public void CanBeReset(ref bool canBeReset) { canBeReset = true; }
        public void Reset() { Set(_def.Default); }
    }

    internal class NSStore : INSStore
    {
        private readonly Dictionary<ENahimicSetting, NSSetting> _settings = new Dictionary<ENahimicSetting, NSSetting>();
        private readonly Action<INSNotificationClient, ENahimicSetting> _notify;
        internal Action<ENahimicSetting> OnChanged;

        public NSStore(ENahimicSettingSource source, Action<INSNotificationClient, ENahimicSetting> notify)
        {
            _notify = notify;
            foreach (var entry in NSControl.s_settingDefs.Where(d => d.Value.Source == source))
            {
                _settings[entry.Key] = new NSSetting(this, entry.Key);
            }
        }

        internal NSSetting this[ENahimicSetting setting]
        {
            get
            {
                NSSetting nsSetting;
                if (!_settings.TryGetValue(setting, out nsSetting))
                {
                    _settings[setting] = nsSetting = new NSSetting(this, setting);
                }
                return nsSetting;
            }
        }

        internal IEnumerable<NSSetting> Settings { get { return _settings.Values; } }

        internal void Changed(ENahimicSetting setting)
        {
            NSControl.NotifyAll(client => _notify(client, setting));
            OnChanged?.Invoke(setting);
        }

        internal void CopyFrom(NSStore other)
        {
            foreach (var entry in other._settings)
            {
                this[entry.Key].Set(entry.Value.Value);
            }
        }

        public void OpenSetting(ENahimicSetting setting, out INSSetting nsSetting) { nsSetting = this[setting]; }
        public void GetSettingCount(out int count) { count = _settings.Count; }
        public void GetSetting(int index, ref INSSetting nsSetting) { nsSetting = _settings.Values.ElementAt(index); }

        // One line a setting: its name, then its value in the invariant culture.
        public void ExportToFile(string path)
        {
            File.WriteAllLines(path, _settings.Select(s => s.Key + "=" + (s.Value.Value is float[] array
                ? string.Join(";", array.Select(f => f.ToString(CultureInfo.InvariantCulture)))
                : Convert.ToString(s.Value.Value, CultureInfo.InvariantCulture))));
        }

        public void ImportFromFile(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split(new[] { '=' }, 2);
                NSSetting nsSetting = this[(ENahimicSetting)System.Enum.Parse(typeof(ENahimicSetting), parts[0])];
                nsSetting.Set(nsSetting.Value is float[]
                    ? parts[1].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(f => float.Parse(f, CultureInfo.InvariantCulture)).ToArray()
                    : Convert.ChangeType(parts[1], nsSetting.Value.GetType(), CultureInfo.InvariantCulture));
            }
        }
    }

    internal class NSProfileImpl : INSProfile
    {
        private readonly Guid _id = Guid.NewGuid();
        private string _name;
        internal readonly NSStore Store;

        public NSProfileImpl(string name)
        {
            _name = name;
            Store = new NSStore(ENahimicSettingSource.cNSettingSourceProfile, (client, setting) => client.ProfileSettingChanged(_id, setting));
            Store.OnChanged = UpdateEqPresetFlags;
        }

        internal Guid Id { get { return _id; } }

        public void GetId(ref Guid id) { id = _id; }
        public void GetName(out string name) { name = _name; }
        public void SetName(string name)
        {
            _name = name;
            NSControl.NotifyAll(client => client.ProfileChanged(_id));
        }
        public void OpenStore(ref INSStore store) { store = Store; }
        public void CanBeDeleted(ref bool canBeDeleted) { canBeDeleted = this != NSControl.s_defaultProfile; }
        public void CanBeReset(ref bool canBeReset) { canBeReset = true; }
        public void Reset()
        {
            foreach (NSSetting nsSetting in Store.Settings.ToList())
            {
                nsSetting.Reset();
            }
        }

        public void GetEqPresetCount(ref int count) { count = NSControl.s_eqPresets.Length; }
        public void GetEqPresetName(int index, ref string name) { name = NSControl.s_eqPresets[index].Name; }

        public void SetCurrentEqPreset(string name)
        {
            float[] bands = NSControl.s_eqPresets.First(p => p.Name == name).Bands;
            for (int i = 0; i < bands.Length; i++)
            {
                Store[ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND1 + i].SetFloatSetting(bands[i]);
            }
        }

        public void GetCurrentEqPreset(out string name)
        {
            var preset = NSControl.s_eqPresets.FirstOrDefault(p =>
                p.Bands.Select((band, i) => (float)Store[ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND1 + i].Value == band).All(equal => equal));
            name = preset.Name;
        }

        // The ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_* flags follow the bands.
        private void UpdateEqPresetFlags(ENahimicSetting changed)
        {
            if (changed < ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND1 || changed > ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND10)
            {
                return;
            }
            string current;
            GetCurrentEqPreset(out current);
            foreach (var preset in NSControl.s_eqPresets)
            {
                Store[preset.Flag].SetBoolSetting(preset.Name == current);
            }
            Store[ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_CUSTOM_MODE].SetBoolSetting(current == null);
        }
    }

    internal class NSApplicationImpl : INSApplication
    {
        private readonly Guid _id = Guid.NewGuid();
        internal NSProfileImpl Profile;
        internal readonly NSStore Store;

        public NSApplicationImpl()
        {
            Store = new NSStore(ENahimicSettingSource.cNSettingSourceApplication, (client, setting) => client.ApplicationSettingChanged(_id, setting));
        }

        public void GetId(ref Guid id) { id = _id; }
        public void OpenStore(ref INSStore store) { store = Store; }
        public void GetProfile(out INSProfile profile) { profile = Profile; }
        public void SetProfile(INSProfile profile)
        {
            Profile = (NSProfileImpl)profile;
            NSControl.NotifyAll(client => client.ApplicationChanged(_id));
        }
    }

    public class NSControl : INSControl
    {
        internal static readonly Dictionary<ENahimicSetting, NSSettingDef> s_settingDefs = new Dictionary<ENahimicSetting, NSSettingDef>();
        internal static readonly (string Name, ENahimicSetting Flag, float[] Bands)[] s_eqPresets =
        {
            ("Music", ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_MUSIC_MODE, new float[] { 3, 2, 1, 0, -1, 0, 1, 2, 3, 3 }),
            ("Movie", ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_MOVIE_MODE, new float[] { 4, 3, 1, 0, 0, 1, 2, 2, 1, 0 }),
            ("Gaming", ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_GAMING_MODE, new float[] { 2, 1, 0, -1, 0, 2, 4, 4, 3, 2 }),
            ("Live", ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_LIVE_MODE, new float[] { -1, 0, 2, 3, 3, 3, 2, 1, 1, 1 }),
            ("Voice", ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_VOICE_MODE, new float[] { -4, -3, -1, 1, 3, 4, 3, 1, -1, -3 }),
            ("Very Heavy Bass", ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_VERY_HEAVYBASS_MODE, new float[] { 9, 8, 6, 3, 0, 0, 0, 0, 0, 0 }),
            ("Mobile Gaming", ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_MOBILEGAMING_MODE, new float[] { 1, 1, 0, 0, 1, 3, 4, 3, 1, 0 }),
            ("Hearing Assist", ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_HEARINGASSIST, new float[] { 0, 0, 0, 1, 2, 4, 6, 7, 8, 8 }),
        };
        private static readonly List<INSNotificationClient> s_clients = new List<INSNotificationClient>();
        private static readonly List<NSProfileImpl> s_profiles = new List<NSProfileImpl>();
        private static readonly Dictionary<string, NSApplicationImpl> s_applications = new Dictionary<string, NSApplicationImpl>();
        private static readonly NSStore s_globalStore;
        internal static readonly NSProfileImpl s_defaultProfile;

        static NSControl()
        {
            const ENahimicSettingSource global = ENahimicSettingSource.cNSettingSourceNone;
            const ENahimicSettingSource profile = ENahimicSettingSource.cNSettingSourceProfile;
            Define(global, false, null, null, ENahimicSetting.kMicRealtimePreview, ENahimicSetting.NS_D_SPEAKER_VUMETER,
                ENahimicSetting.ENS_GET_MANUAL_DEVICE_ID_ON_DISTRIBUTION_PROCESS_ID);
            Define(global, 0.7f, 0.1f, 1.3f, ENahimicSetting.kSetting_SonicMapper_Bands_Displacement_Coefficient);
            Define(global, "", null, null, ENahimicSetting.ENS_SWITCH_MANUAL_DEVICE_ID_ON_PROCESS_ID);
            Define(profile, 0, 0, 7, ENahimicSetting.ENahimicAPI2_SoundTheaterReverb_ReverbPresetLabel, ENahimicSetting.ENS_LAST);
            Define(profile, false, null, null, s_eqPresets.Select(p => p.Flag).Concat(new[]
            {
                ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_GUEST_MODE
            }).ToArray());
            Define(profile, true, null, null, ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_CUSTOM_MODE);
            Define(profile, 10, 10, 10, ENahimicSetting.KS_EQ_TYPE_NUMBERBANDS);
            Define(profile, 12f, 12f, 12f, ENahimicSetting.KS_EQ_TYPE_CEILING);
            Define(profile, 0f, -12f, 12f, Enumerable.Range(0, 10).Select(i => ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND1 + i).ToArray());
            // Speaker angles, in degrees, at the defaults of their layout (see ESpeakersDeflautValues).
            float[] angles = { 30, -30, 0, 0, 150, -150, 90, -90, 30, -30, 30, -30, 0, 0, 120, -120 };
            for (int i = 0; i < angles.Length; i++)
            {
                Define(profile, angles[i], -180f, 180f, ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_FL + i);
            }
            Define(profile, false, null, null, ENahimicSetting.kEQState, ENahimicSetting.kBassBoostState, ENahimicSetting.kVoiceClarityState,
                ENahimicSetting.kCompressorState, ENahimicSetting.kVirtualSurroundState, ENahimicSetting.kUpmixState, ENahimicSetting.kReverbState);
            Define(global, false, null, null, ENahimicSetting.kNoiseGateState, ENahimicSetting.kPerfectVoiceState,
                ENahimicSetting.kMicENCState, ENahimicSetting.kMicBeamFormingState, ENahimicSetting.kSonicRadarState);
            // Bass boost in dB, noise gate threshold in dB, the others in percent.
            Define(profile, 6f, 0f, 12f, ENahimicSetting.kBassBoostLevel);
            Define(profile, 50f, 0f, 100f, ENahimicSetting.kVoiceClarityLevel, ENahimicSetting.kCompressorLevel);
            Define(profile, 30f, 0f, 100f, ENahimicSetting.kReverbLevel);
            Define(global, -50f, -80f, 0f, ENahimicSetting.kNoiseGateLevel);
            Define(global, 50f, 0f, 100f, ENahimicSetting.kPerfectVoiceLevel);

            s_globalStore = new NSStore(global, (client, setting) => client.GlobalSettingChanged(setting));
            s_defaultProfile = new NSProfileImpl("Default");
            s_profiles.Add(s_defaultProfile);
            s_applications["Default"] = new NSApplicationImpl { Profile = s_defaultProfile };
        }

        private static void Define(ENahimicSettingSource source, object defaultValue, object min, object max, params ENahimicSetting[] settings)
        {
            foreach (ENahimicSetting setting in settings)
            {
                s_settingDefs[setting] = new NSSettingDef { Source = source, Default = defaultValue, Min = min, Max = max };
            }
        }

        internal static NSSettingDef Def(ENahimicSetting setting)
        {
            NSSettingDef def;
            if (!s_settingDefs.TryGetValue(setting, out def))
            {
                throw new COMException("Setting not supported: " + setting);
            }
            return def;
        }

        // Every registered client hears of every change, the program's own included.
        internal static void NotifyAll(Action<INSNotificationClient> notification)
        {
            List<INSNotificationClient> clients;
            lock (s_clients)
            {
                clients = s_clients.ToList();
            }
            clients.ForEach(notification);
        }

        public void OpenStore(out INSStore store) { store = s_globalStore; }
        public void OpenDefaultProfile(out INSProfile profile) { profile = s_defaultProfile; }
        public void OpenProfile(Guid id, out INSProfile profile) { profile = s_profiles.FirstOrDefault(p => p.Id == id); }
        public void GetProfileCount(ref int count) { count = s_profiles.Count; }
        public void GetProfile(int index, ref INSProfile profile) { profile = s_profiles[index]; }

        public void DuplicateProfile(Guid id, out INSProfile copy)
        {
            NSProfileImpl source = s_profiles.First(p => p.Id == id);
            string name;
            source.GetName(out name);
            NSProfileImpl profile = new NSProfileImpl(name);
            profile.Store.CopyFrom(source.Store);
            s_profiles.Add(profile);
            copy = profile;
            NotifyAll(client => client.ProfileAdded(profile.Id));
        }

        public void RemoveProfile(INSProfile profile)
        {
            NSProfileImpl removed = (NSProfileImpl)profile;
            if (removed == s_defaultProfile || !s_profiles.Remove(removed))
            {
                throw new COMException("Profile can't be removed");
            }
            NotifyAll(client => client.ProfileRemoved(removed.Id));
            foreach (NSApplicationImpl application in s_applications.Values.Where(a => a.Profile == removed))
            {
                application.SetProfile(s_defaultProfile);
            }
        }

        public void OpenDefaultApplication(out INSApplication application) { application = s_applications["Default"]; }

        public void OpenApplication(string name, ref INSApplication application)
        {
            NSApplicationImpl found;
            application = s_applications.TryGetValue(name, out found) ? found : null;
        }

        public void GetSettingSource(ENahimicSetting setting, ref ENahimicSettingSource source) { source = Def(setting).Source; }

        public void RegisterNotificationClient(ref INSNotificationClient client)
        {
            lock (s_clients)
            {
                s_clients.Add(client);
            }
        }

        public void UnregisterNotificationClient(ref INSNotificationClient client)
        {
            lock (s_clients)
            {
                s_clients.Remove(client);
            }
        }

        // No sound goes through a driver here: every meter reads silence.
        public void GetVUMeterEnergy(ENahimicSetting setting, ENahimicSettingDevice device, ref float energy) { energy = 0f; }

        // No device has its form factor overridden.
        public void GetNahimicFormFactorOverride(string deviceId, ref ENahimicFormFactorOverride formFactor) { formFactor = ENahimicFormFactorOverride.eNFFManual; }
    }

    public class NSControlClass : NSControl
    {
    }

    public class NSSimpleControl : NSControl
    {
    }
}

namespace NahimicSettingsControlLib.Enum
{
    public enum ENahimicSetting
    {
        KS_EQ_TYPE_NUMBERBANDS = NahimicSettingsControlLib.ENahimicSetting.KS_EQ_TYPE_NUMBERBANDS,
        KS_EQ_TYPE_CEILING = NahimicSettingsControlLib.ENahimicSetting.KS_EQ_TYPE_CEILING,
        KS_EQ_TYPE_FREQUENCYBAND1 = NahimicSettingsControlLib.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND1,
        KS_EQ_TYPE_FREQUENCYBAND2 = NahimicSettingsControlLib.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND2,
        KS_EQ_TYPE_FREQUENCYBAND3 = NahimicSettingsControlLib.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND3,
        KS_EQ_TYPE_FREQUENCYBAND4 = NahimicSettingsControlLib.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND4,
        KS_EQ_TYPE_FREQUENCYBAND5 = NahimicSettingsControlLib.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND5,
        KS_EQ_TYPE_FREQUENCYBAND6 = NahimicSettingsControlLib.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND6,
        KS_EQ_TYPE_FREQUENCYBAND7 = NahimicSettingsControlLib.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND7,
        KS_EQ_TYPE_FREQUENCYBAND8 = NahimicSettingsControlLib.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND8,
        KS_EQ_TYPE_FREQUENCYBAND9 = NahimicSettingsControlLib.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND9,
        KS_EQ_TYPE_FREQUENCYBAND10 = NahimicSettingsControlLib.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND10,
        KS_SPEAKER_POS_FRONTLEFT = NahimicSettingsControlLib.ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_FL,
        KS_SPEAKER_POS_FRONRIGHT = NahimicSettingsControlLib.ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_FR,
        KS_SPEAKER_POS_CENTER = NahimicSettingsControlLib.ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_FC,
        KS_SPEAKER_POS_SUBWOOFER = NahimicSettingsControlLib.ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_LFE,
        KS_SPEAKER_POS_REARLEFT = NahimicSettingsControlLib.ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_RL,
        KS_SPEAKER_POS_REARRIGHT = NahimicSettingsControlLib.ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_RR,
        KS_SPEAKER_POS_SIDELEFT = NahimicSettingsControlLib.ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_SL,
        KS_SPEAKER_POS_SIDERIGHT = NahimicSettingsControlLib.ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_SR,
    }
}
