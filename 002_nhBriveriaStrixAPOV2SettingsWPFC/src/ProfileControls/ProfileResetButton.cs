/*
 * A button that calls Reset on the profile named by ProfileId when the settings service allows it,
 * and enables itself only while that profile can be reset. The enable state is refreshed on load,
 * on every ProfileId change and after each reset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using NahimicSettingsControlExpertLib;

namespace ZaldeNix
{
    public class ProfileResetButton : Button
    {
        public static readonly DependencyProperty ProfileIdProperty = DependencyProperty.Register("ProfileId", typeof(Guid), typeof(ProfileResetButton), new PropertyMetadata(Guid.Empty, OnProfileIdChanged));
        static void OnProfileIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileResetButton button = (ProfileResetButton)d;
            button.InternalUpdate();
        }

        #region "Public methods"
        public Guid ProfileId
        {
            get { return (Guid)GetValue(ProfileIdProperty); }
            set { SetValue(ProfileIdProperty, value); }
        }


        public ProfileResetButton() : base()
        {
            this.Click += new RoutedEventHandler(ProfileResetButton_Click);
            this.Loaded += new RoutedEventHandler(ProfileResetButton_Loaded);
        }

        private void ProfileResetButton_Loaded(object sender, RoutedEventArgs e)
        {
            InternalUpdate();
        }

        /// <summary>
        /// Reset runs only if CanBeReset is true at click time; the enable state is refreshed
        /// afterwards because the reset may change what CanBeReset reports.
        /// </summary>
        private void ProfileResetButton_Click(object sender, EventArgs e)
        {
            INSProfile insProfile;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(ProfileId, out insProfile);

            if (insProfile != null)
            {
                bool bCanBeReset = false;
                insProfile.CanBeReset(ref bCanBeReset);                

                if (bCanBeReset)
                {
                   insProfile.Reset();
                   InternalUpdate();
                }
            }
        }
        #endregion

        /// <summary>
        /// A null profile from OpenProfile leaves the flag false, so the button is disabled.
        /// </summary>
        private void InternalUpdate()
        {
            INSProfile insProfile = null;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(ProfileId, out insProfile);
            bool bCanBeReset = false;
            insProfile?.CanBeReset(ref bCanBeReset);
            this.IsEnabled = bCanBeReset;
        }
    }
}
