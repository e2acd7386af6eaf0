/*
 * Checks the Nahimic settings library through the static NahimicSettingsControl instances every
 * test shares. It covers which subscribers hear a profile setting change, how profile wrappers
 * compare and which one is default, and how virtual speakers map to angle settings. The "NS"
 * collection makes xUnit run these tests one after another with the other classes in that
 * collection, so they never touch the shared settings at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NahimicSettingsControlLib;
using Xunit;
using ZaldeNix;

namespace Tests
{
    [Collection("NS")]
    public class LibraryTests
    {
        /// <summary>
        /// Logs every SettingChanged call as a tuple; with IsBlind set, the test expects the
        /// handler to deliver it nothing.
        /// </summary>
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
            // Both observers go on the static handler, so the finally block must take them off
            // again or later tests would keep feeding them.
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
                // Raising the band by one and then resetting it yields at least one notification;
                // only its presence is asserted, not how many arrive.
                band.GetFloatSetting(out before);
                band.SetFloatSetting(before + 1);
                band.Reset();

                // The casts give the literal tuple Guid? elements so it compares equal to the
                // recorded ones: no app id, and this profile's id.
                Assert.Contains((ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND3, (Guid?)null, (Guid?)profileId), seeing.Changes);
                Assert.Empty(blind.Changes);
            }
            finally
            {
                NahimicSettingsControl.s_NahimicSettingsObserverHandler.Unsubscribe(seeing);
                NahimicSettingsControl.s_NahimicSettingsObserverHandler.Unsubscribe(blind);
            }

            // Once unsubscribed, flipping a global setting and flipping it back, which leaves its
            // value as found, must add nothing to the log.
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

        [Fact]
        public void ProfilesAreTheSameProfileByIdAndOnlyTheDefaultIsDefault()
        {
            INSProfile defaultProfile;
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out defaultProfile);
            INSProfile copy;
            // The copy is made from the default profile's ID and removed in finally, so the shared
            // profile list ends as it began.
            NahimicSettingsControl.s_NahimicSettings.DuplicateProfile(new ZaldeNix.ProfileControls.NSProfile(defaultProfile).ID, out copy);
            try
            {
                var selected = new ZaldeNix.ProfileControls.NSProfile(defaultProfile);
                var copied = new ZaldeNix.ProfileControls.NSProfile(copy);

                // Two wrappers around the same profile compare equal; a duplicate is a different
                // profile, and only the original keeps IsDefault.
                Assert.Equal(new ZaldeNix.ProfileControls.NSProfile(defaultProfile), selected);
                Assert.NotEqual(copied, selected);
                Assert.True(selected.IsDefault);
                Assert.False(copied.IsDefault);
            }
            finally
            {
                NahimicSettingsControl.s_NahimicSettings.RemoveProfile(copy);
            }
        }

        [Fact]
        public void VirtualSpeakersReadTheAngleSettingsTheirViewWatches()
        {
            // Enum arithmetic gives the eight consecutive settings from the front-left angle on,
            // in the same order as the speakers listed below.
            var watched = Enumerable.Range(0, 8).Select(i => ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_FL + i).ToList();
            var speakers = new[] { ESpeakerId.k_FrontLeft71, ESpeakerId.k_FrontRight71, ESpeakerId.k_Center71, ESpeakerId.k_SubWoofer71,
                ESpeakerId.k_RearLeft71, ESpeakerId.k_RearRight71, ESpeakerId.k_SideLeft71, ESpeakerId.k_SideRight71 };

            Assert.Equal(watched, speakers.Select(ESpeakersDeflautValues.GetENahimicSetting));
            Assert.All(speakers, s => Assert.Equal(EAudioMask._7_1_Speaker, ESpeakersDeflautValues.GetEAudioMask(s)));
            // The side-right speaker defaults to minus a quarter turn, about -1.570796 radians,
            // compared to six decimal places.
            Assert.Equal(-Math.PI / 2, ESpeakersDeflautValues.GetDefaultRadAngle(ESpeakerId.k_SideRight71), 6);
        }
    }
}
