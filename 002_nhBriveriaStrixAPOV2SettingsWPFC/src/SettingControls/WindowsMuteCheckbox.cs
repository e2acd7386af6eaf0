/*
 * Keeps a checkbox and an endpoint's mute in step both ways. Setting MMDeviceID swaps the followed
 * endpoint through WindowsVolumeSlider.FollowEndpoint and shows that endpoint's mute, a user check
 * or uncheck writes Mute, and the endpoint's notifications are marshalled to the UI thread through
 * the Dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NAudio.CoreAudioApi;

namespace ZaldeNix
{
    /// <summary>
    /// The mute of the Core Audio endpoint MMDeviceID (checked: muted), following changes made elsewhere
    /// </summary>
    public class WindowsMuteCheckbox : CheckBox
    {
        private string _mmDeviceId;
        private AudioEndpointVolume _endpointVolume;
        /// <summary>
        /// True only while ShowMute sets IsChecked, so the OnChecked or OnUnchecked call this
        /// raises does not write the shown value back to the endpoint.
        /// </summary>
        private bool _bUpdateUI = false;

        public string MMDeviceID
        {
            get { return _mmDeviceId; }
            set
            {
                _mmDeviceId = value;
                _endpointVolume = WindowsVolumeSlider.FollowEndpoint(_endpointVolume, value, HandleVolumeNotification);
                if (_endpointVolume != null)
                {
                    // With a null MMDeviceID there is no endpoint, and the box keeps its last
                    // state.
                    ShowMute(_endpointVolume.Mute);
                }
            }
        }

        private void HandleVolumeNotification(AudioVolumeNotificationData data)
        {
            Dispatcher.BeginInvoke(new Action(() => ShowMute(data.Muted)));
        }

        private void ShowMute(bool muted)
        {
            _bUpdateUI = true;
            IsChecked = muted;
            _bUpdateUI = false;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            SetMute(true);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            SetMute(false);
        }

        private void SetMute(bool mute)
        {
            if (!_bUpdateUI && _endpointVolume != null)
            {
                _endpointVolume.Mute = mute;
            }
        }
    }
}
