/*
 * Connects one SettingsUserControl to the settings library and relays change notifications back to
 * it. Initialize subscribes to the shared observer handler. It then resolves the profile and the
 * application, opens the INSSetting objects for the setting or settings the control names, and
 * creates a timer that starts disarmed. SettingChanged filters each library callback through
 * IsObserving and stores the latest change per setting in a locked dictionary. It re-arms the
 * timer each time, so a burst of changes is flushed once, 100 ms after the last one, as
 * dispatcher-posted Notify calls made while IsMuted is true. UpdateProfile and UpdateApplication
 * reopen their target and the settings, and once loaded they notify every setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NahimicSettingsControlLib;
using NahimicSettingsControlExpertLib;

using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

namespace ZaldeNix
{
    public class SettingsHandler : INahimicSettingsObserver
    {
        /// <summary>
        /// The control whose NSetting or NSettingList chooses which settings are handled. Notify
        /// calls are also sent to this control.
        /// </summary>
        protected SettingsUserControl _userControl;
        /// <summary>
        /// Records that Subscribe ran, so Uninitialize unsubscribes only when a subscription
        /// exists.
        /// </summary>
        protected bool _subscribeToNSettingDone = false;
        /// <summary>
        /// Setting ids named by the control, in order. It is null when the control names neither a
        /// single setting nor a list.
        /// </summary>
        protected List<ENahimicSetting> _ENSettingList;
        /// <summary>
        /// Opened settings in the same order as _ENSettingList. It stays null when no store could
        /// be opened.
        /// </summary>
        protected List<INSSetting> _NSettingList;

        public virtual bool IsBlind
        {
            get;
            set;
        }

        /// <summary>
        /// Set to true around each Notify call posted by OnSettingChangedTimer and reset to false
        /// right after it.
        /// </summary>
        public virtual bool IsMuted
        {
            get;
            set;
        }

        /// <summary>
        /// Set at the end of Initialize. Until then, UpdateProfile and UpdateApplication reopen
        /// their data but do not notify.
        /// </summary>
        protected bool _loaded = false;

        /// <summary>
        /// Starts as Auto and is overwritten by UpdateInternalSettings with the source of the first
        /// listed setting. It decides which store GetStore opens and which id IsObserving compares.
        /// </summary>
        public ENahimicSettingSource ENSettingSource = ENahimicSettingSource.cNSettingSourceAuto;

        private INSProfile _NSProfile = null;
        private INSApplication _NSApplication = null;
        /// <summary>
        /// The id of the profile actually opened. The constructor seeds it with DefaultProfileId,
        /// UpdateInternalProfile replaces it with the default profile's id on fallback, and it
        /// becomes Guid.Empty when no profile opens.
        /// </summary>
        private Guid _NSProfileGUID = Guid.Empty;
        private string _NSApplicationName = "Default";
        private Guid _NSApplicationGUID = Guid.Empty;
        private Timer _settingChangedTimer;
        /// <summary>
        /// Keyed by setting, so several changes to one setting before the timer fires collapse into
        /// a single entry; the latest one wins.
        /// </summary>
        private Dictionary<ENahimicSetting, SettingChangedData> _settingChangedDataDict;


        private struct SettingChangedData
        {
            public ENahimicSetting eSetting;
            public Guid? appId;
            public Guid? profileId;
        }

        public SettingsHandler(SettingsUserControl userControl)
        {
            IsBlind = false;
            IsMuted = false;
            _userControl = userControl;
            _NSProfileGUID = SettingsUserControl.DefaultProfileId;
        }

        /// <summary>
        /// Returns the first opened setting, or null when none is open. This suits controls that
        /// handle a single setting.
        /// </summary>
        public INSSetting NSSetting
        {
            get
            {
                if (_NSettingList == null)
                {
                    return null;
                }
                if (_NSettingList.Count == 0)
                {
                    return null;
                }
                return _NSettingList[0];
            }
        }

        public List<INSSetting> NSSettingList
        {
            get
            {
                return _NSettingList;
            }
        }

        public INSProfile NSProfile
        {
            get
            {
                return _NSProfile;
            }
        }

        public INSApplication NSApplication
        {
            get
            {
                return _NSApplication;
            }
        }
        /// <summary>
        /// The profile and the application are resolved before the settings because GetStore,
        /// called from UpdateInternalSettings, reads _NSProfile and _NSApplication. _loaded is set
        /// last.
        /// </summary>
        public virtual void Initialize()
        {
            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Subscribe(this);
            _subscribeToNSettingDone = true;
            this.UpdateInternalProfile();
            this.UpdateInternalApplication();
            this.UpdateInternalSettings();
            _settingChangedDataDict = new Dictionary<ENahimicSetting, SettingChangedData>();
            // A due time of Timeout.Infinite keeps the timer idle until SettingChanged arms it.
            // With period 0, each arming fires the callback once.
            _settingChangedTimer = new Timer(OnSettingChangedTimer, null, Timeout.Infinite, 0);
            _loaded = true;
        }

        public virtual void Uninitialize()
        {
            if (_subscribeToNSettingDone)
            {
                NahimicSettingsControl.s_NahimicSettingsObserverHandler.Unsubscribe(this);
            }
            if (_settingChangedTimer != null)
            {
                // Stops any pending callback before disposal. Clearing the field makes a second
                // Uninitialize skip this block.
                _settingChangedTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _settingChangedTimer.Dispose();
                _settingChangedTimer = null;
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread. Holding the dictionary lock keeps SettingChanged from
        /// adding entries while the batch is posted and cleared. Each entry becomes a work item at
        /// DataBind priority on the control's dispatcher, and the copy in data gives each lambda
        /// the value from its own iteration.
        /// </summary>
        private void OnSettingChangedTimer(object state)
        {
            lock (_settingChangedDataDict)
            {
                foreach (var entry in _settingChangedDataDict)
                {
                    var data = entry.Value;
                    _userControl.Dispatcher.BeginInvoke(
                        DispatcherPriority.DataBind, new Action(() =>
                        {
                            // IsMuted is true only while Notify runs, and the lock on this handler
                            // brackets that whole span.
                            lock (this)
                            {
                                this.IsMuted = true;
                                _userControl.Notify(data.eSetting);
                                this.IsMuted = false;
                            }
                        }));
                }
                // Cleared inside the lock after posting, so later changes start a new batch and
                // re-arm the timer.
                _settingChangedDataDict.Clear();
            }
        }

        /// <summary>
        /// First tries the requested profile id. If that fails, it opens the default profile and
        /// adopts that profile's id, so IsObserving compares against the profile that is really
        /// open. If neither opens, the id becomes Guid.Empty.
        /// </summary>
        private void UpdateInternalProfile()
        {
            _NSProfile = null;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(_NSProfileGUID, out _NSProfile);
            if (_NSProfile == null)
            {
                NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out _NSProfile);
                if (_NSProfile != null)
                {
                    // GetId writes the default profile's id into _NSProfileGUID through the ref
                    // argument.
                    _NSProfile.GetId(ref _NSProfileGUID);
                }
                else
                {
                    _NSProfileGUID = Guid.Empty;
                }
            }
        }
        /// <summary>
        /// The settings are reopened as well because settings with a profile source are read from
        /// that profile's store.
        /// </summary>
        public void UpdateProfile(Guid profileId)
        {
            _NSProfileGUID = profileId;
            _NSProfile = null;
            UpdateInternalProfile();
            UpdateInternalSettings();
            if (!_loaded)
                return;
            NotifyAllSettings();
        }

        /// <summary>
        /// Tries the application by name and falls back to the default application. In both cases
        /// the opened application's id is stored. The name keeps the requested value when the
        /// fallback succeeds and is reset to "Default" only when nothing opens.
        /// </summary>
        private void UpdateInternalApplication()
        {
            NahimicSettingsControl.s_NahimicSettings.OpenApplication(_NSApplicationName, ref _NSApplication);
            if (_NSApplication != null)
            {
                _NSApplication.GetId(ref _NSApplicationGUID);
            }
            else
            {
                NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out _NSApplication);
                if (_NSApplication != null)
                {
                    _NSApplication.GetId(ref _NSApplicationGUID);
                }
                else
                {
                    _NSApplicationName = "Default";
                    _NSApplicationGUID = Guid.Empty;
                }
            }
        }

        /// <summary>
        /// Like UpdateProfile, this reopens the settings so that settings with an application
        /// source come from the new application's store.
        /// </summary>
        public void UpdateApplication(string applicationName)
        {
            _NSApplicationName = applicationName;
            _NSApplication = null;
            UpdateInternalApplication();
            UpdateInternalSettings();
            if (!_loaded)
                return;
            NotifyAllSettings();
        }
        /// <summary>
        /// Does nothing here. It is virtual so that a derived handler can react to a device change.
        /// </summary>
        public virtual void UpdateDevice(Guid deviceId)
        {

        }
        /// <summary>
        /// A single NSetting on the control takes precedence over NSettingList. When neither is
        /// set, both lists stay null and the method returns, so IsObserving rejects every change
        /// and NotifyAllSettings does nothing. For example, a list [A, B] gives _ENSettingList [A,
        /// B]; the source is read for A only, one store is opened, and A and B are opened from it
        /// in that order.
        /// </summary>
        public void UpdateInternalSettings()
        {
            _ENSettingList = null;
            _NSettingList = null;
            if (_userControl.NSetting != ENahimicSetting.cNSettingNone)
            {
                _ENSettingList = new List<ENahimicSetting>() { _userControl.NSetting };
            }
            else
            {
                if (_userControl.NSettingList != null)
                {
                    _ENSettingList = new List<ENahimicSetting>();
                    foreach (NahimicSettingEntry entry in _userControl.NSettingList)
                    {
                        _ENSettingList.Add(entry.NSetting);
                    }
                }
                else
                {
                    return;
                }
            }

            // The source of the first setting is applied to all settings in the list.
            NahimicSettingsControl.s_NahimicSettings.GetSettingSource(_ENSettingList[0], ref ENSettingSource);

            NahimicSettingsControlLib.INSStore nsStore = GetStore();
            // When GetStore returns null, _NSettingList stays null, and IsObserving then returns
            // false for every change.
            if (nsStore != null)
            {
                _NSettingList = new List<INSSetting>();
                INSSetting nsSetting;
                foreach (ENahimicSetting eSetting in _ENSettingList)
                {
                    nsStore.OpenSetting(eSetting, out nsSetting);
                    _NSettingList.Add(nsSetting);
                }
            }
        }

        /// <summary>
        /// For an application or profile source, uses the current object, or opens the default one
        /// when the current object is null. A None source uses the control's own store. Any other
        /// source, including Auto and Device, throws.
        /// </summary>
        protected virtual NahimicSettingsControlLib.INSStore GetStore()
        {
            NahimicSettingsControlLib.INSStore nsStore = null;


            switch (ENSettingSource)
            {
                case ENahimicSettingSource.cNSettingSourceNone:
                    NahimicSettingsControl.s_NahimicSettings.OpenStore(out nsStore);
                    break;
                case ENahimicSettingSource.cNSettingSourceApplication:
                    if (_NSApplication != null)
                    {
                        _NSApplication.OpenStore(ref nsStore);
                    }
                    else
                    {
                        INSApplication defaultApp = null;
                        NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out defaultApp);
                        defaultApp.OpenStore(ref nsStore);
                    }
                    break;
                case ENahimicSettingSource.cNSettingSourceProfile:
                    if (_NSProfile != null)
                    {
                        _NSProfile.OpenStore(ref nsStore);
                    }
                    else
                    {
                        INSProfile defaultProfile = null;
                        NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out defaultProfile);
                        defaultProfile.OpenStore(ref nsStore);
                    }
                    break;
                default:
                    throw new Exception("Type of Setting not managed");
            }

            return nsStore;
        }

        /// <summary>
        /// Calls Notify synchronously on the caller's thread for every named setting. It returns
        /// early when no settings were opened and skips calls while the control is not loaded.
        /// </summary>
        protected void NotifyAllSettings()
        {
            if (_NSettingList == null)
            {
                return;
            }
            foreach (ENahimicSetting eSetting in _ENSettingList)
            {
                if (_userControl.IsLoaded)
                    _userControl.Notify(eSetting);
            }
        }

        /// <summary>
        /// Observer callback from the library. Each accepted change re-arms the timer 100 ms ahead.
        /// For example, changes at 0 ms and 50 ms to the same setting produce one Notify, posted
        /// about 150 ms after the first change.
        /// </summary>
        public void SettingChanged(ENahimicSetting value, Guid? appId, Guid? profileId)
        {
            if (IsObserving(value, appId, profileId))
            {
                lock (_settingChangedDataDict)
                {
                    _settingChangedDataDict[value] = new SettingChangedData()
                    {
                        eSetting = value,
                        appId = appId,
                        profileId = profileId
                    };
                    _settingChangedTimer.Change(100, Timeout.Infinite);
                }
            }
        }

        public void StreamListChanged()
        {

        }

        /// <summary>
        /// Accepts only a setting in _ENSettingList whose change belongs to the current target. For
        /// an application source, appId must equal _NSApplicationGUID; for a profile source,
        /// profileId must equal _NSProfileGUID. A null id never equals a Guid, so it is rejected. A
        /// None source accepts any ids, a Device source is always rejected, and Auto throws.
        /// </summary>
        public virtual bool IsObserving(ENahimicSetting eSetting, Guid? appId, Guid? profileId)
        {
            if (_NSettingList == null || _ENSettingList == null)
            {
                return false;
            }
            if (!_ENSettingList.Contains(eSetting))
            {
                return false;
            }
            switch (ENSettingSource)
            {
                case ENahimicSettingSource.cNSettingSourceApplication:
                    if (appId != _NSApplicationGUID)
                    {
                        return false;
                    }
                    break;
                case ENahimicSettingSource.cNSettingSourceProfile:
                    if (profileId != _NSProfileGUID)
                    {
                        return false;
                    }
                    break;
                case ENahimicSettingSource.cNSettingSourceDevice:
                    return false;
                case ENahimicSettingSource.cNSettingSourceNone:
                    break;
                default:
                    throw new Exception("Type of Setting not managed");
            }
            return true;
        }
    }
}
