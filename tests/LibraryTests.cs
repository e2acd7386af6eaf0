using System;
using System.Collections.Generic;
using NahimicSettingsControlLib;
using Xunit;
using ZaldeNix;

namespace Tests
{
    [Collection("NS")]
    public class LibraryTests
    {
        private class Observer : INahimicSettingsObserver
        {
            public readonly List<(ENahimicSetting Setting, Guid? AppId, Guid? ProfileId)> Changes = new List<(ENahimicSetting, Guid?, Guid?)>();
            public bool IsBlind { get; set; }
            public void SettingChanged(ENahimicSetting value, Guid? appId, Guid? profileId) { Changes.Add((value, appId, profileId)); }
            public void StreamListChanged() { }
        }

        [Fact]
        public void ProfileSettingChangeReachesSeeingSubscribersOnly()
        {
            var seeing = new Observer();
            var blind = new Observer { IsBlind = true };
            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Subscribe(seeing);
            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Subscribe(blind);
            try
            {
                INSProfile profile;
                NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out profile);
                Guid profileId = Guid.Empty;
                profile.GetId(ref profileId);
                INSStore store = null;
                profile.OpenStore(ref store);
                INSSetting band;
                store.OpenSetting(ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND3, out band);
                float before;
                band.GetFloatSetting(out before);
                band.SetFloatSetting(before + 1);
                band.Reset();

                Assert.Contains((ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND3, (Guid?)null, (Guid?)profileId), seeing.Changes);
                Assert.Empty(blind.Changes);
            }
            finally
            {
                NahimicSettingsControl.s_NahimicSettingsObserverHandler.Unsubscribe(seeing);
                NahimicSettingsControl.s_NahimicSettingsObserverHandler.Unsubscribe(blind);
            }

            int seen = seeing.Changes.Count;
            INSStore global;
            NahimicSettingsControl.s_NahimicSettings.OpenStore(out global);
            INSSetting preview;
            global.OpenSetting(ENahimicSetting.kMicRealtimePreview, out preview);
            bool state;
            preview.GetBoolSetting(out state);
            preview.SetBoolSetting(!state);
            preview.SetBoolSetting(state);
            Assert.Equal(seen, seeing.Changes.Count);
        }
    }
}
