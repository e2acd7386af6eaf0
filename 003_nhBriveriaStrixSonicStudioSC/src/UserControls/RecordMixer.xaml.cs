/*
 * Recording mixer panel that lists the audio devices passed to SetAudioDeviceList and hides itself
 * when OK is pressed. A ProfileId dependency property copies its value into a plain field.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AudioDeviceManager;

namespace UISonicStudioSC
{
    /// <summary>
    /// RecordMixer.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RecordMixer : UserControl
    {
        #region dependency property, property
        /// <summary>
        /// Copies each new dependency property value into _profileID, which the ProfileId getter
        /// reads.
        /// </summary>
        private static void OnNSProfileIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RecordMixer control = (RecordMixer)d;
            control.ProfileId = (Guid)e.NewValue;
        }
        /// <summary>
        /// Passes every value through unchanged.
        /// </summary>
        private static object CoerceNSProfileId(DependencyObject d, object value)
        {
            return value;
        }

        public static readonly DependencyProperty ProfileIdProperty =
            DependencyProperty.Register("ProfileId", typeof(Guid), typeof(RecordMixer),
            new FrameworkPropertyMetadata(
                Guid.Empty,
                new PropertyChangedCallback(OnNSProfileIdChanged),
                new CoerceValueCallback(CoerceNSProfileId)
            ));
        private Guid _profileID = Guid.Empty;
        /// <summary>
        /// Setting this property writes only the field; the dependency property value and any
        /// bindings to it stay as they were.
        /// </summary>
        public Guid ProfileId
        {
            get { return _profileID; }
            set { _profileID = value; }
        }
        #endregion
        
        public RecordMixer()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        public void SetAudioDeviceList(ICollection<AudioDevice> audioDeviceList)
        {
            // The list box shows the given collection itself. Later changes appear only if the
            // collection raises collection-change notifications.
            RecordMixerListBox.ItemsSource = audioDeviceList;
        }
    }
}
