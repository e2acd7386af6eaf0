/*
 * Forwards expert-setting change callbacks from NahimicSettingsControlExpert.s_NahimicSettings to
 * a list of observers. It registers with that source on the first Subscribe and unregisters once
 * Unsubscribe empties the list. Global changes reach observers with a null device id and
 * per-device changes with the device's Guid. Observers whose IsBlind is true at that moment are
 * skipped, and device added, removed and changed callbacks are ignored.
 */
using System;
using System.Collections.Generic;
using NahimicSettingsControlExpertLib;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    public class NahimicSettingsObserverHandlerExpert : INSExpertNotificationClient, IDisposable
    {
        public NahimicSettingsObserverHandlerExpert()
        {
            m_Observers = new List<INahimicSettingsObserverExpert>();
        }

        ~NahimicSettingsObserverHandlerExpert()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
        }
        // The bulk of the clean-up code is implemented in Dispose(bool)
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                // free managed resources
                m_Observers = null;
            }

            GC.SuppressFinalize(this);
        }

        public void Subscribe(INahimicSettingsObserverExpert observer)
        {
            lock (this)
            {
                // m_bRegistered keeps the client registered only once, however many observers
                // subscribe.
                if (!m_bRegistered)
                {
                    INSExpertNotificationClient client = this;
                    NahimicSettingsControlExpert.s_NahimicSettings.RegisterExpertNotificationClient(ref client);
                    m_bRegistered = true;
                }
            }

            // List.Add accepts duplicates: an observer subscribed twice is notified twice per
            // change and needs two Unsubscribe calls to leave.
            m_Observers.Add(observer);
        }

        public void Unsubscribe(INahimicSettingsObserverExpert observer)
        {
            lock (this)
            {
                m_Observers.Remove(observer);
                // Remove takes out one occurrence; the source is released only when the last
                // observer has gone.
                if ((m_bRegistered) && (m_Observers.Count == 0))
                {
                    INSExpertNotificationClient client = this;
                    NahimicSettingsControlExpert.s_NahimicSettings.UnregisterExpertNotificationClient(ref client);
                    m_bRegistered = false;
                }
            }
        }

        public void Notify(ENahimicSetting value, Guid? deviceId)
        {
            // Dispose sets the list to null, so notifications arriving after disposal are dropped.
            if (m_Observers == null) return;
            // The list of observers can be modified during the call so copy the list.
            List<INahimicSettingsObserverExpert> observeCopy = new List<INahimicSettingsObserverExpert>();
            foreach (var observer in m_Observers)
            {
                // IsBlind is read on every notification, so an observer can mute itself without
                // unsubscribing.
                if (!observer.IsBlind)
                {
                    observeCopy.Add(observer);
                }
            }

            foreach (var observer in observeCopy)
            {
                observer.SettingChanged(value, deviceId);
            }
        }

        // This is for Global value changing.
        public void GlobalSettingChanged(ENahimicSetting value)
        {
            // A null deviceId tells observers the change is global rather than tied to one device.
            Notify(value, null);
        }

        public void DeviceAdded(Guid DeviceGuid)
        {
        }

        public void DeviceRemoved(Guid DeviceGuid)
        { }

        public void DeviceChanged(Guid deviceGuid)
        { }

        public void DeviceSettingChanged(Guid DeviceGuid, ENahimicSetting value)
        {
            Notify(value, DeviceGuid);
        }

        List<INahimicSettingsObserverExpert> m_Observers;
        bool m_bRegistered = false;

    }
}
