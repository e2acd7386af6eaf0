/*
 * Extends the settings handler so it can also work against one device's settings. Initialize and
 * Uninitialize register and unregister with the device-level observer before deferring to the base
 * class. UpdateDevice opens the chosen device, refreshes internal settings and, once loaded,
 * notifies every setting. When the setting source is the device, GetStore and IsObserving switch
 * to that device. Device notifications are forwarded to the base three-argument SettingChanged
 * with the device id placed where an application id normally goes.
 */
using System;
using NahimicSettingsControlLib;
using NahimicSettingsControlExpertLib;

namespace ZaldeNix
{
    // A SettingsHandler that also reaches the settings of one device (ENahimicSettingSource.cNSettingSourceDevice).
    public class SettingsHandlerExpert : SettingsHandler, INahimicSettingsObserverExpert
    {
        /// <summary>
        /// Holds the device opened by the most recent UpdateDevice call, together with its id.
        /// </summary>
        private INSDevice _NSDevice = null;
        private Guid _NSDeviceGUID = Guid.Empty;

        public SettingsHandlerExpert(SettingsUserControl userControl)
            : base(userControl)
        {
        }

        public override void Initialize()
        {
            NahimicSettingsControlExpert.s_NahimicSettingsObserverHandlerExpert.Subscribe(this);
            base.Initialize();
        }

        public override void Uninitialize()
        {
            NahimicSettingsControlExpert.s_NahimicSettingsObserverHandlerExpert.Unsubscribe(this);
            base.Uninitialize();
        }

        public override void UpdateDevice(Guid deviceId)
        {
            _NSDeviceGUID = deviceId;
            // Cleared before the ref call so that, if OpenDevice leaves it unassigned, the
            // previously opened device is not reused.
            _NSDevice = null;
            NahimicSettingsControlExpert.s_NahimicSettings.OpenDevice(deviceId, ref _NSDevice);
            UpdateInternalSettings();
            // Before loading, only internal state is refreshed and no change notifications go out.
            if (!_loaded)
                return;
            NotifyAllSettings();
        }

        protected override NahimicSettingsControlLib.INSStore GetStore()
        {
            if (ENSettingSource != ENahimicSettingSource.cNSettingSourceDevice)
            {
                return base.GetStore();
            }
            NahimicSettingsControlExpertLib.INSStore nsStore = null;
            if (_NSDevice != null)
            {
                _NSDevice.OpenStore(out nsStore);
            }
            // Returns null when no device has been opened.
            return nsStore;
        }

        // A device's setting changed: the device id travels where SettingsHandler carries an application id.
        public void SettingChanged(ENahimicSetting value, Guid? deviceId)
        {
            SettingChanged(value, deviceId, null);
        }

        public override bool IsObserving(ENahimicSetting eSetting, Guid? appId, Guid? profileId)
        {
            if (ENSettingSource != ENahimicSettingSource.cNSettingSourceDevice)
            {
                return base.IsObserving(eSetting, appId, profileId);
            }
            // Here appId carries a device id because of the forwarding in SettingChanged, so this
            // matches only the device last passed to UpdateDevice. A null appId never equals a
            // Guid, so it returns false.
            return _NSettingList != null && _ENSettingList.Contains(eSetting) && appId == _NSDeviceGUID;
        }
    }
}
