/*
 * A button that deletes the profile named by ProfileId when the settings service reports it
 * deletable. It enables itself only for deletable profiles, checked on load and on every ProfileId
 * change. A click either hands the request to DeleteRequested subscribers or, when there are none,
 * deletes the profile directly through DeleteProfile.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using ZaldeNix.ProfileControls;

namespace ZaldeNix
{
    public class ProfileDeleteButton : Button
    {
        /// <summary>
        /// When this event has subscribers, a click never deletes anything itself; the handler
        /// receives the profile ID and may call DeleteProfile.
        /// </summary>
        public event EventHandler<DeleteRequestEventArgs> DeleteRequested;
        public class DeleteRequestEventArgs : EventArgs
        {
            public Guid ProfileId { get; set; }
            public DeleteRequestEventArgs(Guid profileId)
            {
                ProfileId = profileId;
            }
        }

        public ProfileDeleteButton()
            : base()
        {
            this.Content = "Delete";
            this.Click += new RoutedEventHandler(ProfileDeleteButton_Click);
            this.Loaded += new RoutedEventHandler(ProfileDeleteButton_Loaded);
        }

        private void ProfileDeleteButton_Loaded(object sender, RoutedEventArgs e)
        {
            InternalUpdate();
        }

        public static readonly DependencyProperty ProfileIdProperty = DependencyProperty.Register("ProfileId", typeof(Guid), typeof(ProfileDeleteButton),
              new PropertyMetadata(Guid.Empty, OnProfileIdChanged));

        static void OnProfileIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileDeleteButton button = (ProfileDeleteButton)d;
            button.InternalUpdate();
        }

        /// <summary>
        /// CanBeDeleted is checked again at click time, so a profile that became undeletable since
        /// the last enable update is left alone.
        /// </summary>
        private void ProfileDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            INSProfile insProfile = null;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(ProfileId, out insProfile);

            if (insProfile != null)
            {
                bool bCanBeDeleted = false;
                insProfile.CanBeDeleted(ref bCanBeDeleted);

                if (bCanBeDeleted)
                {
                    if (DeleteRequested != null) DeleteRequested(this, new DeleteRequestEventArgs(ProfileId));
                    else DeleteProfile();
                }
            }
        }

        /// <summary>
        /// Public and callable later, for example from a DeleteRequested handler, so it reopens the
        /// profile and repeats the CanBeDeleted check before RemoveProfile.
        /// </summary>
        public void DeleteProfile()
        {
            INSProfile insProfile = null;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(ProfileId, out insProfile);

            if (insProfile != null)
            {
                bool bCanBeDeleted = false;
                insProfile.CanBeDeleted(ref bCanBeDeleted);

                if (bCanBeDeleted)
                {
                    NahimicSettingsControl.s_NahimicSettings.RemoveProfile(insProfile);
                }
            }
        }

        public Guid ProfileId
        {
            get { return (Guid)GetValue(ProfileIdProperty); }
            set { SetValue(ProfileIdProperty, value); }
        }

        /// <summary>
        /// If OpenProfile yields null for the current ProfileId, the flag stays false and the
        /// button is disabled; the default ID, Guid.Empty, goes through the same path.
        /// </summary>
        private void InternalUpdate()
        {
            INSProfile insProfile = null;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(ProfileId, out insProfile);
            bool bCanBeDeleted = false;
            insProfile?.CanBeDeleted(ref bCanBeDeleted);
            this.IsEnabled = bCanBeDeleted;
        }
    }
}
