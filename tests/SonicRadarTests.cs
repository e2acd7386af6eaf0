/*
 * Exercises the SonicMapper application-profile COM object and the ApplicationInfo wrapper built
 * on it. It covers percent values turned into driver ranges, smoothness copied to a global Nahimic
 * setting, per-action shortcuts, sort order, game-folder scanning, enhancers, ObservableSet and
 * the shipped test sound. All tests go through one static COM object. Each test puts a fresh GUID
 * in its app names so it finds its own apps among those left by other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using NahimicSettingsControlLib;
using PellaRen;
using SonicMapperProfileCOMDllLib;
using Xunit;
using ZaldeNix;

namespace Tests
{
    [Collection("NS")]
    public class SonicRadarTests
    {
        private class Observer : ISonicMapperAppProfileObserver
        {
            public readonly List<string> Added = new List<string>(), Changed = new List<string>();
            public void AppProfileAdded(string bstrID) { Added.Add(bstrID); }
            public void AppProfileChanged(string bstrID) { Changed.Add(bstrID); }
        }

        /// <summary>
        /// One instance serves every test in the class.
        /// </summary>
        private static readonly SonicMapperApplicationProfileCOM _com = new SonicMapperApplicationProfileCOMClass();

        /// <summary>
        /// AddApplication hands back no id, so the helper reads every id, wraps each one and takes
        /// the last whose name matches; each call gets its own temp folder path, and the radar flag
        /// is set afterwards through the wrapper.
        /// </summary>
        private static ApplicationInfo NewApp(string name, bool certified = false, bool radar = true)
        {
            _com.AddApplication(name, name + ".exe", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), certified);
            Array ids;
            _com.GetApplicationIDs(out ids);
            ApplicationInfo app = ids.Cast<string>().Select(id => new ApplicationInfo(NahimicSettingsControl.s_NahimicSettings, id)).Last(a => a.Name == name);
            app.IsSonicMapperEnabled = radar;
            return app;
        }

        [Fact]
        public void PercentSettingsMapToTheDriverRanges()
        {
            ApplicationInfo app = NewApp("percents" + Guid.NewGuid());
            float raw = 0;

            // Transparency complements opacity: 25 percent is stored as 1 - 25/100 = 0.75 and
            // reads back as 25.
            app.SonicMapperTransparency = 25;
            _com.GetOpacity(app.Id, ref raw);
            Assert.Equal(0.75f, raw, 4);
            Assert.Equal(25, app.SonicMapperTransparency, 3);

            // Likewise, 100 percent signal transparency leaves a bar opacity of 0.
            app.SonicMapperSignalTransparency = 100;
            _com.GetBarOpacity(app.Id, ref raw);
            Assert.Equal(0f, raw, 4);

            // Size is stored as 0.30 at 100 percent and 0.075 at 0 percent, and 0 reads back
            // unchanged.
            app.SonicMapperSize = 100;
            _com.GetSize(app.Id, ref raw);
            Assert.Equal(0.30f, raw, 4);
            app.SonicMapperSize = 0;
            _com.GetSize(app.Id, ref raw);
            Assert.Equal(0.075f, raw, 4);
            Assert.Equal(0, app.SonicMapperSize, 3);
        }

        [Fact]
        public void SmoothnessReachesTheAppAndTheGlobalNahimicSetting()
        {
            ApplicationInfo app = NewApp("smooth" + Guid.NewGuid());
            // Full smoothness gives 1.3 both in the app's bar smoothness and in the global
            // displacement-coefficient setting.
            app.SonicMapperSignalSmoothness = 100;

            float raw = 0, global;
            _com.GetBarSmoothness(app.Id, ref raw);
            INSStore store;
            NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);
            INSSetting setting;
            store.OpenSetting(ENahimicSetting.kSetting_SonicMapper_Bands_Displacement_Coefficient, out setting);
            setting.GetFloatSetting(out global);
            Assert.Equal(1.3f, raw, 4);
            Assert.Equal(1.3f, global, 4);
            Assert.Equal(100, app.SonicMapperSignalSmoothness, 3);
        }

        [Fact]
        public void ShortcutIsKeptPerAction()
        {
            ApplicationInfo app = NewApp("keys" + Guid.NewGuid());
            // Setting one action's shortcut leaves another action's at 0.
            app.ShortKeyNextSize = 0x1141;
            Assert.Equal(0x1141u, app.ShortKeyNextSize);
            Assert.Equal(0u, app.ShortKeyNextPosition);
        }

        [Fact]
        public void SortedSetOrdersRadarThenCertifiedThenNameAndIgnoresEquals()
        {
            // Expected order is radar-enabled before disabled, then certified before not, then by
            // name. So certA and certB (certified, radar on) come first in name order, then plain
            // (not certified), and off comes last although it is certified, because its radar is
            // off.
            string tag = Guid.NewGuid().ToString();
            ApplicationInfo off = NewApp("a" + tag, true, false);
            ApplicationInfo plain = NewApp("a" + tag + "plain");
            ApplicationInfo certB = NewApp("b" + tag, true);
            ApplicationInfo certA = NewApp("a" + tag + "cert", true);
            var set = new CObservableSortedSet<ApplicationInfo> { off, plain, certB, certA };

            Assert.Equal(new[] { certA, certB, plain, off }, set);
            // This has the same id in upper case; the set takes it as the same entry, so Add
            // leaves four items and Remove drops plain.
            var twin = new ApplicationInfo(NahimicSettingsControl.s_NahimicSettings, plain.Id.ToUpper());
            set.Add(twin);
            Assert.Equal(4, set.Count);
            Assert.True(set.Remove(twin));
            Assert.DoesNotContain(plain, set);
        }

        [Fact]
        public void ScanReportsOnlyNewlyAddedGames()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var observer = new Observer();
            // The observer is subscribed and monitoring started before any scan, so the
            // AppProfileAdded calls checked after the finally block get logged.
            _com.SubscribeForNotification(observer);
            _com.StartMonitor(EApplicationProfileNotification.CO_BOTH_CHANGE_AND_ADD);
            Environment.SetEnvironmentVariable("SONICMAPPER_GAMES_FOLDER", folder);
            try
            {
                // The folder does not exist yet, so this first scan runs over a missing folder and
                // must find nothing.
                Assert.Empty(ApplicationScanner.Scan(_com, IntPtr.Zero));
                // A game one folder down is found, a repeat scan reports nothing already known,
                // and an exe at the top level is found next, so scanning goes into subfolders and
                // returns only new names, without the .exe extension.
                Directory.CreateDirectory(Path.Combine(folder, "one"));
                File.WriteAllText(Path.Combine(folder, "one", "GameOne.exe"), "");
                Assert.Equal(new[] { "GameOne" }, ApplicationScanner.Scan(_com, IntPtr.Zero));
                Assert.Empty(ApplicationScanner.Scan(_com, IntPtr.Zero));
                File.WriteAllText(Path.Combine(folder, "GameTwo.exe"), "");
                Assert.Equal(new[] { "GameTwo" }, ApplicationScanner.Scan(_com, IntPtr.Zero));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SONICMAPPER_GAMES_FOLDER", null);
                _com.StopMonitor();
                _com.UnsubscribeForNotification(observer);
                Directory.Delete(folder, true);
            }
            // The two scans added one game each, hence two AppProfileAdded ids; the last is
            // GameTwo, registered with its full path and as certified.
            ApplicationInfo two = new ApplicationInfo(NahimicSettingsControl.s_NahimicSettings, observer.Added.Last());
            Assert.Equal(2, observer.Added.Count);
            Assert.Equal("GameTwo", two.Name);
            Assert.Equal(Path.Combine(folder, "GameTwo.exe"), two.FullPath);
            Assert.True(two.IsCertifiedApplication);
        }

        [Fact]
        public void EnhancerSwitchedOnAndOffIsActivatedForItsAppOnly()
        {
            ApplicationInfo app = NewApp("enh" + Guid.NewGuid());
            ApplicationInfo other = NewApp("enh" + Guid.NewGuid());
            var changes = new List<string>();
            app.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            // The app's enhancer list holds one Fire enhancer and no AllThreats one. Switching
            // Fire on adds it to this app's ActivatedEnhancers only and raises PropertyChanged for
            // that list; switching it off takes it out.
            CEnhancerInfo fire = app.Enhancers.Single(e => e.EnhancerType == EnhancerType.kEnhancerType_Fire);
            Assert.DoesNotContain(app.Enhancers, e => e.EnhancerType == EnhancerType.kEnhancerType_AllThreats);
            Assert.True(fire.CanBeDeactivated);

            fire.IsEnabled = true;
            Assert.Contains(fire, app.ActivatedEnhancers);
            Assert.Empty(other.ActivatedEnhancers);
            Assert.Contains("ActivatedEnhancers", changes);

            fire.IsEnabled = false;
            Assert.DoesNotContain(fire, app.ActivatedEnhancers);
        }

        [Fact]
        public void ObservableSetRefusesDuplicates()
        {
            var set = new ObservableSet<string>();
            // AddRange skips the second "a", and writing an item already in the set through the
            // indexer throws instead.
            set.AddRange(new[] { "a", "b", "a" });
            Assert.Equal(new[] { "a", "b" }, set);
            Assert.Throws<InvalidOperationException>(() => set[1] = "a");
        }

        [Fact]
        public void TestSoundShipsWithTheProgram()
        {
            // The wav must be copied to Resources/Sounds in the output folder; a positive length
            // shows NAudio could parse it.
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Sounds", "SonicRadarTest.wav");
            using (var reader = new NAudio.Wave.WaveFileReader(file))
            {
                Assert.True(reader.TotalTime > TimeSpan.Zero);
            }
        }
    }
}
