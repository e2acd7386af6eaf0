/*
 * On OK, duplicates the profile ProfileId through the shared
 * NahimicSettingsControl.s_NahimicSettings, names the copy from ProfileNameTextBox, and makes it
 * the default application's profile. Either button then only hides the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using ZaldeNix;

namespace UISonicStudioSC
{
    /// <summary>
    /// Names and makes a copy of the profile ProfileId
    /// </summary>
    public partial class ProfileCopyControl : UserControl
    {
        public static readonly DependencyProperty ProfileIdProperty =
            DependencyProperty.Register("ProfileId", typeof(Guid), typeof(ProfileCopyControl));

        public Guid ProfileId
        {
            get { return (Guid)GetValue(ProfileIdProperty); }
            set { SetValue(ProfileIdProperty, value); }
        }

        public ProfileCopyControl()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            INSControl nsControl = NahimicSettingsControl.s_NahimicSettings;
            INSProfile newProfile;
            nsControl.DuplicateProfile(ProfileId, out newProfile);
            newProfile.SetName(ProfileNameTextBox.Text);

            INSApplication application;
            nsControl.OpenDefaultApplication(out application);
            // The copy replaces whatever profile the default application had.
            application.SetProfile(newProfile);

            // Hidden, unlike Collapsed, keeps the control's space in the layout.
            this.Visibility = Visibility.Hidden;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }
    }
}
