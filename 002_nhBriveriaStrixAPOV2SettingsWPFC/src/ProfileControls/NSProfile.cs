/*
 * Wraps an INSProfile for display in profile lists, asking the service for its name and ID on each
 * access and recording at construction whether it is the default profile. Equality and hash code
 * both come from the profile ID, so separate wrappers of one profile are interchangeable.
 */
using System;
using System.ComponentModel;
using NahimicSettingsControlLib;

namespace ZaldeNix.ProfileControls
{
    public class NSProfile : INotifyPropertyChanged
    {
        /// <summary>
        /// Opens the default profile on every construction and compares IDs, so IsDefault reflects
        /// the default as it was when the wrapper was built, until it is set explicitly.
        /// </summary>
        public NSProfile(INSProfile insProfile)
        {
            INSProfile = insProfile;

            NahimicSettingsControlLib.INSProfile defaultProfile = null;
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out defaultProfile);
            Guid defaultID = new Guid();
            defaultProfile.GetId(ref defaultID);
            _isDefault = (defaultID == ID);
        }

        #region "Public fields"
        public INSProfile INSProfile { get; private set; }
        public string Name { get { string name; INSProfile.GetName(out name); return name; } }
        public Guid ID { get { Guid profileID = new Guid(); INSProfile.GetId(ref profileID); return profileID; } }

        bool _isDefault;
        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; NotifyPropertyChanged("IsDefault"); }
        }
        #endregion

        #region "Public methods"		
        public override string ToString() { return Name; }

        /// <summary>
        /// Null and non-NSProfile arguments fall back to reference equality; NSProfiles compare by
        /// ID, which lets a newly built wrapper match a listed one for the same profile.
        /// </summary>
        public override bool Equals(object profile)
        {
            if (profile == null || profile.GetType() != typeof(NSProfile))
                return base.Equals(profile);

            return profile != null && ID == ((NSProfile)profile).ID;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
        #endregion

        #region "INPCInterfaceImplementation"
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
