using System;
using SonicMapperProfileCOMDllLib;
using System.ComponentModel;
using NahimicSettingsControlLib;

namespace PellaRen
{
    /// <summary>
    /// Provides a struct for COM enhancers by making them handy
    /// </summary>
    public class CEnhancerInfo : IEquatable<CEnhancerInfo> , INotifyPropertyChanged
    {
        /// <summary>
        /// Together with appID, selects the state used in IsEnabled. Equality and hashing use strID
        /// alone.
        /// </summary>
        public readonly string strID;
        public readonly string appID;

        /// <summary>
        /// Enhancer's display name
        /// </summary>
        public string Name
        {
            get
            {
                string name;
                _EnhancerProfileCOM.GetEnhancerName(strID, out name);
                return name;
            }
        }

        /// <summary>
        /// Dedicated event handling
        /// We use the same COM instance for all profiles but Id is adapted for each
        /// </summary>
        private static SonicMapperEnhancerProfileCOM _EnhancerProfileCOM = new SonicMapperEnhancerProfileCOMClass();
        /// <summary>
        /// Shared by all instances; calls differ only in the ids passed.
        /// </summary>
        private static SonicMapperApplicationProfileCOM _appProfileCOM = new SonicMapperApplicationProfileCOMClass();

        
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Status of the Enhancer for the "current" profile
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                bool isEnabled;
                // Locks the shared enhancer COM object so that state reads and writes from all
                // instances are serialized. The change event is raised while the lock is held, so
                // handlers run under it.
                lock (_EnhancerProfileCOM)
                {
                    _appProfileCOM.GetEnhancerState(strID, appID, out isEnabled);

                    return isEnabled;
                }
            }
            set
            {
                lock (_EnhancerProfileCOM)
                {
                    _appProfileCOM.SetEnhancerState(strID, appID, value);
                    this.OnPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Provide an accessor to check if this enhancer can be deactivated or not
        /// </summary>
        public bool CanBeDeactivated
        {
            get
            {
                bool bIsAlwaysOn;
                // For now (sonicmapper < 3.5) use COM instance unique to de dedicated app because no such API
                _EnhancerProfileCOM.IsEnhancerAlwaysActivated(strID, out bIsAlwaysOn);

                // True unless the enhancer is always activated.
                return !bIsAlwaysOn;
            }
        }

        /// <summary>
        /// Quick Access to check the Enhancer type
        /// </summary>
        public EnhancerType EnhancerType
        {
            get
            {
                int type;
                _EnhancerProfileCOM.GetEnhancerType(strID, out type);

                // The raw int is cast without a range check.
                return (EnhancerType)type;
            }
        }
        #region constructors
        /// <summary>
        /// COM enhancer info constructor -> internal to NS
        /// </summary>
        public CEnhancerInfo(string id, string applicationId, INSControl nsCtrl)
        {
            // The COM instance is shared, so the NS instance passed by the most recently built
            // enhancer applies to all of them.
            _EnhancerProfileCOM.SetNSInstance(nsCtrl);
            this.strID = id;
            this.appID = applicationId;
        }
        #endregion

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// IEquatable interface implementation.
        /// </summary>
        public bool Equals(CEnhancerInfo enhInf)
        {
            // Two infos for the same enhancer under different applications compare equal.
            return strID.Equals(enhInf.strID);
        }

        public override int GetHashCode()
        {
            return strID.GetHashCode();
        }

    }
}
