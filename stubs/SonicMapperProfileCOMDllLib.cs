// Stands in for SonicMapperProfileCOMDllLib, the radar driver's COM library of game profiles,
// radar enhancers and the supported-games scan: one in-memory state shared by every instance.
// While monitoring, observers hear of each application added, and of each one changed when it is saved.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NahimicSettingsControlLib;

namespace SonicMapperProfileCOMDllLib
{
    public enum ESonicMapperShortcut
    {
        SHORTCUT_TOGGLE_DISPLAY,
        SHORTCUT_NEXT_ENHANCER,
        SHORTCUT_TOGGLE_AUDIO_ENHANCER,
        SHORTCUT_INCREASE_OPACITY,
        SHORTCUT_DECREASE_OPACITY,
        SHORTCUT_NEXT_POSITION,
        SHORTCUT_NEXT_SIZE,
    }

    public enum EApplicationProfileNotification
    {
        CO_BOTH_CHANGE_AND_ADD = 3,
    }

    public interface ISonicMapperAppProfileObserver
    {
        void AppProfileAdded(string bstrID);
        void AppProfileChanged(string bstrID);
    }

    public class SonicMapperApplicationProfileCOM
    {
        private class Profile
        {
            public string Name, ExeName, Directory;
            public bool SonicMapper = true, Certified, Test;
            public float Opacity = 0.8f, BarOpacity = 1, Size = 0.15f, X = 0.5f, Y = 0.5f, BarSmoothness = 0.7f;
            public uint[] Shortcuts = new uint[7];
            public string FullPath => Path.Combine(Directory, ExeName);
            public HashSet<string> Enhancers = new HashSet<string>(SonicMapperEnhancerProfileCOM.AlwaysActivated);

            public Profile Copy()
            {
                Profile p = (Profile)MemberwiseClone();
                p.Shortcuts = (uint[])Shortcuts.Clone();
                p.Enhancers = new HashSet<string>(Enhancers);
                return p;
            }
        }

        private const string _defaultId = "{00000000-0000-0000-0000-000000000000}";
        private static readonly Dictionary<string, Profile> _profiles = new Dictionary<string, Profile> { { _defaultId, new Profile { Name = "Default", ExeName = "", Directory = "" } } };
        private static readonly List<ISonicMapperAppProfileObserver> _observers = new List<ISonicMapperAppProfileObserver>();
        private static bool _monitoring;

        private static Profile P(string id)
        {
            lock (_profiles)
            {
                return _profiles[id.ToLower()];
            }
        }

        private static void Notify(Action<ISonicMapperAppProfileObserver> call)
        {
            ISonicMapperAppProfileObserver[] observers;
            lock (_observers)
            {
                observers = _monitoring ? _observers.ToArray() : new ISonicMapperAppProfileObserver[0];
            }
            foreach (ISonicMapperAppProfileObserver observer in observers)
            {
                call(observer);
            }
        }

        private static void Add(string id, string name, string exeName, string directory, bool certified, bool test)
        {
            lock (_profiles)
            {
                if (_profiles.ContainsKey(id) || _profiles.Values.Any(p => string.Equals(p.FullPath, Path.Combine(directory, exeName), StringComparison.OrdinalIgnoreCase)))
                {
                    throw new COMException("Application already registered");
                }
                Profile profile = _profiles[_defaultId].Copy();
                profile.Name = name;
                profile.ExeName = exeName;
                profile.Directory = directory;
                profile.Certified = certified;
                profile.Test = test;
                _profiles[id] = profile;
            }
            Notify(o => o.AppProfileAdded(id));
        }

        public void AddApplication(string name, string exeName, string directory, bool certified)
        {
            Add(Guid.NewGuid().ToString("B"), name, exeName, directory, certified, false);
        }

        public void AddDemoApplication(string name, string exeName, string directory, string id)
        {
            Add(id.ToLower(), name, exeName, directory, false, true);
        }

        public void GetApplicationIDs(out Array ids)
        {
            lock (_profiles)
            {
                ids = _profiles.Keys.Where(id => id != _defaultId).ToArray();
            }
        }

        public void GetDefaultApplicationID(ref string id)
        {
            id = _defaultId;
        }

        public void SaveApplication(string id)
        {
            Notify(o => o.AppProfileChanged(id));
        }

        public void StartMonitor(EApplicationProfileNotification notification)
        {
            _monitoring = true;
        }

        public void StopMonitor()
        {
            _monitoring = false;
        }

        public void SubscribeForNotification(ISonicMapperAppProfileObserver observer)
        {
            lock (_observers)
            {
                _observers.Add(observer);
            }
        }

        public void UnsubscribeForNotification(ISonicMapperAppProfileObserver observer)
        {
            lock (_observers)
            {
                _observers.Remove(observer);
            }
        }

        public void GetApplicationName(string id, out string name) { name = P(id).Name; }
        public void GetApplicationExeName(string id, out string exeName) { exeName = P(id).ExeName; }
        public void GetApplicationFullPath(string id, out string fullPath) { fullPath = P(id).FullPath; }
        public void GetApplicationDirectory(string id, out string directory) { directory = P(id).Directory; }
        public void GetSonicMapperState(string id, out bool enabled) { enabled = P(id).SonicMapper; }
        public void SetSonicMapperState(string id, bool enabled) { P(id).SonicMapper = enabled; }
        public void IsTestApplication(string id, out bool test) { test = P(id).Test; }
        public void IsCertifiedApplication(string id, out bool certified) { certified = P(id).Certified; }
        public void GetOpacity(string id, ref float opacity) { opacity = P(id).Opacity; }
        public void SetOpacity(string id, float opacity) { P(id).Opacity = opacity; }
        public void GetBarOpacity(string id, ref float opacity) { opacity = P(id).BarOpacity; }
        public void SetBarOpacity(string id, float opacity) { P(id).BarOpacity = opacity; }
        public void GetSize(string id, ref float size) { size = P(id).Size; }
        public void SetSize(string id, float size) { P(id).Size = size; }
        public void GetXPosition(string id, ref float x) { x = P(id).X; }
        public void SetXPosition(string id, float x) { P(id).X = x; }
        public void GetYPosition(string id, ref float y) { y = P(id).Y; }
        public void SetYPosition(string id, float y) { P(id).Y = y; }
        public void GetBarSmoothness(string id, ref float smoothness) { smoothness = P(id).BarSmoothness; }
        public void SetBarSmoothness(string id, float smoothness) { P(id).BarSmoothness = smoothness; }
        public void GetShortcut(string id, ESonicMapperShortcut shortcut, ref uint key) { key = P(id).Shortcuts[(int)shortcut]; }
        public void SetShortcut(string id, ESonicMapperShortcut shortcut, uint key) { P(id).Shortcuts[(int)shortcut] = key; }

        public void GetEnhancerState(string enhancerId, string id, out bool enabled)
        {
            enabled = P(id).Enhancers.Contains(enhancerId);
        }

        public void SetEnhancerState(string enhancerId, string id, bool enabled)
        {
            if (enabled)
                P(id).Enhancers.Add(enhancerId);
            else
                P(id).Enhancers.Remove(enhancerId);
        }
    }

    public class SonicMapperApplicationProfileCOMClass : SonicMapperApplicationProfileCOM
    {
    }

    public class SonicMapperEnhancerProfileCOM
    {
        // The driver's enhancers: id, name, type (as PellaRen.EnhancerType), always activated
        private static readonly (string Id, string Name, int Type, bool AlwaysOn)[] _enhancers =
        {
            ("{5e1b0001-0000-0000-0000-000000000000}", "Low range", 1, false),
            ("{5e1b0002-0000-0000-0000-000000000000}", "Medium range", 2, false),
            ("{5e1b0003-0000-0000-0000-000000000000}", "High range", 3, false),
            ("{5e1b0006-0000-0000-0000-000000000000}", "Fire", 6, false),
            ("{5e1b0007-0000-0000-0000-000000000000}", "Bomb", 7, false),
            ("{5e1b0009-0000-0000-0000-000000000000}", "All threats", 9, true),
        };

        internal static IEnumerable<string> AlwaysActivated => _enhancers.Where(e => e.AlwaysOn).Select(e => e.Id);

        private static (string Id, string Name, int Type, bool AlwaysOn) E(string id)
        {
            return _enhancers.First(e => e.Id == id);
        }

        // The driver applies the enhancers through this settings control; nothing to apply here.
        public void SetNSInstance(INSControl nsControl)
        {
        }

        public void GetEnhancerCount(out int count) { count = _enhancers.Length; }
        public void GetEnhancerID(int index, ref string id) { id = _enhancers[index].Id; }
        public void GetEnhancerName(string id, out string name) { name = E(id).Name; }
        public void GetEnhancerType(string id, out int type) { type = E(id).Type; }
        public void IsEnhancerAlwaysActivated(string id, out bool alwaysOn) { alwaysOn = E(id).AlwaysOn; }
    }

    public class SonicMapperEnhancerProfileCOMClass : SonicMapperEnhancerProfileCOM
    {
    }

    public interface IParsingGamesListCOM
    {
        void ScanSupportedGames();
        void GetScannedGamesCount(out int count);
        void GetScannedGamesName(int index, ref string name);
        void GetScannedGamesExeName(int index, ref string exeName);
        void GetScannedGamesInstallDirectory(int index, ref string directory);
    }

    // The scan finds the executables under the folder that the environment variable
    // SONICMAPPER_GAMES_FOLDER names (none while it is unset or the folder is missing).
    public class ParsingGamesListCOMClass : IParsingGamesListCOM
    {
        private static string[] _games = new string[0];

        public void ScanSupportedGames()
        {
            string folder = Environment.GetEnvironmentVariable("SONICMAPPER_GAMES_FOLDER");
            // A missing folder holds no game; folders that can't be read are skipped (EnumerationOptions.IgnoreInaccessible)
            _games = string.IsNullOrEmpty(folder) || !Directory.Exists(folder) ? new string[0]
                : Directory.GetFiles(folder, "*.exe", new EnumerationOptions { RecurseSubdirectories = true });
        }

        public void GetScannedGamesCount(out int count) { count = _games.Length; }
        public void GetScannedGamesName(int index, ref string name) { name = Path.GetFileNameWithoutExtension(_games[index]); }
        public void GetScannedGamesExeName(int index, ref string exeName) { exeName = Path.GetFileName(_games[index]); }
        public void GetScannedGamesInstallDirectory(int index, ref string directory) { directory = Path.GetDirectoryName(_games[index]); }
    }
}
