/*
 * Fans out change notifications from the settings library to a list of observers. The handler
 * registers itself as the library's notification client when an observer subscribes while it is
 * unregistered, and unregisters when the list becomes empty or on Dispose. Global, application and
 * profile setting callbacks are funneled into Notify, with the app or profile id filled in
 * according to the source, and both stream list callbacks go to NotifyStreamListChange. Each of
 * these two methods snapshots the observers whose IsBlind is false under the list lock, then calls
 * them outside it. Application and profile add, remove and change callbacks do nothing.
 */
using System;
using System.Collections.Generic;




namespace ZaldeNix
{
    public class NahimicSettingsObserverHandler : NahimicSettingsControlLib.INSNotificationClient, IDisposable
    {
        /// <summary>
        /// Observers to call back. Dispose sets this to null, and the Notify methods check for
        /// null, so callbacks that arrive after disposal do nothing.
        /// </summary>
        private List<INahimicSettingsObserver> m_Observers;
        /// <summary>
        /// True while this object is registered with the shared settings instance; it keeps
        /// register and unregister calls paired.
        /// </summary>
        private bool m_bRegistered;

        public NahimicSettingsObserverHandler()
        {
            this.m_Observers = new List<INahimicSettingsObserver>();
        }

        /// <summary>
        /// The finalizer passes false, so it skips unregistration and leaves the observer list
        /// alone.
        /// </summary>
        ~NahimicSettingsObserverHandler()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// With bDisposing true, it unregisters if still registered and drops the observer list;
        /// with false, it only suppresses finalization.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                if (this.m_bRegistered)
                {
                    // The ref parameter needs a variable of the interface type, so this is first
                    // copied into a local.
                    NahimicSettingsControlLib.INSNotificationClient client = this;
                    NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
                    this.m_bRegistered = false;
                }
                this.m_Observers = null;
            }

            GC.SuppressFinalize(this);
        }

        // observer pattern
        public void Subscribe(INahimicSettingsObserver observer)
        {
            // The outer lock on this keeps m_bRegistered in step with the real registration across
            // Subscribe and Unsubscribe. The inner lock on the list is the same lock the Notify
            // methods take.
            lock(this)
            {
                if (!this.m_bRegistered)
                {
                    NahimicSettingsControlLib.INSNotificationClient client = this;
                    NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
                    this.m_bRegistered = true;
                }

                lock (this.m_Observers)
                {
                    // Duplicates are not checked: an observer subscribed twice is called twice per
                    // event and needs two Unsubscribe calls, since Remove takes out only the first
                    // occurrence.
                    this.m_Observers.Add(observer);
                }
            }
        }

        public void Unsubscribe(INahimicSettingsObserver observer)
        {
            lock (this)
            {
                lock (this.m_Observers)
                {
                    // Removing an observer that is not in the list leaves it unchanged.
                    this.m_Observers.Remove(observer);
                }

                // Unregistration waits until the list empties. With two subscribers, the first
                // Unsubscribe leaves Count at 1 and the handler stays registered; the second
                // brings Count to 0 and unregisters.
                if (this.m_bRegistered && this.m_Observers.Count == 0)
                {
                    NahimicSettingsControlLib.INSNotificationClient client = this;
                    NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
                    this.m_bRegistered = false;
                }
            }
        }

        /// <summary>
        /// appId and profileId are both null for a global change; only one of them is set for an
        /// application or profile change.
        /// </summary>
        public void Notify(NahimicSettingsControlLib.ENahimicSetting value, Guid? appId, Guid? profileId)
        {
            List<INahimicSettingsObserver> observers = this.m_Observers;
            if (observers == null)
            {
                return;
            }

            // The snapshot lets an observer subscribe or unsubscribe from inside its callback
            // without changing the list during enumeration, and no lock is held while observers
            // run.
            List<INahimicSettingsObserver> copy = new List<INahimicSettingsObserver>();
            lock (observers)
            {
                foreach (INahimicSettingsObserver observer in observers)
                {
                    // Blindness is checked when the snapshot is taken, so an observer that turns
                    // blind during dispatch still gets this call.
                    if (observer.IsBlind == false)
                    {
                        copy.Add(observer);
                    }
                }
            }

            foreach (INahimicSettingsObserver observer in copy)
            {
                observer.SettingChanged(value, appId, profileId);
            }
        }

        public void NotifyStreamListChange()
        {
            List<INahimicSettingsObserver> observers = this.m_Observers;
            if (observers == null)
            {
                return;
            }

            List<INahimicSettingsObserver> copy = new List<INahimicSettingsObserver>();
            lock (observers)
            {
                foreach (INahimicSettingsObserver observer in observers)
                {
                    if (observer.IsBlind == false)
                    {
                        copy.Add(observer);
                    }
                }
            }

            foreach (INahimicSettingsObserver observer in copy)
            {
                observer.StreamListChanged();
            }
        }

        // Interface INSNotificationClient
        public void GlobalSettingChanged(NahimicSettingsControlLib.ENahimicSetting value)
        {
            Notify(value, null, null);
        }

        public void GlobalStreamListChanged()
        {
            NotifyStreamListChange();
        }

        /// <summary>
        /// Application add, remove and change events are accepted but not forwarded.
        /// </summary>
        public void ApplicationAdded(Guid appId) { }
        public void ApplicationRemoved(Guid appId) { }
        public void ApplicationChanged(Guid appId) { }

        public void ApplicationSettingChanged(Guid appId, NahimicSettingsControlLib.ENahimicSetting value)
        {
            Notify(value, appId, null);
        }

        /// <summary>
        /// The app id is dropped, so observers get the same StreamListChanged call as for a global
        /// stream list change.
        /// </summary>
        public void ApplicationStreamListChanged(Guid appId)
        {
            NotifyStreamListChange();
        }

        public void ProfileAdded(Guid profileID) { }
        public void ProfileRemoved(Guid profileID) { }
        public void ProfileChanged(Guid profileID) { }
        public void ProfileSettingChanged(Guid profileID, NahimicSettingsControlLib.ENahimicSetting value)
        {
            Notify(value, null, profileID);
        }
    }
}
