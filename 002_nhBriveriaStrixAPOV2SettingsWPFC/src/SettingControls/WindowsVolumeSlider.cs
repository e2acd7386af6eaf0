/*
 * Keeps a 0 to 100 slider and an endpoint's master volume scalar (0 to 1) in step both ways.
 * FollowEndpoint, which WindowsMuteCheckbox also uses, moves the notification subscription from
 * the old endpoint to the new one, and notifications are marshalled to the UI thread through the
 * Dispatcher.
 */
using System;
using System.Windows.Controls;
using NAudio.CoreAudioApi;

namespace ZaldeNix
{
    /// <summary>
    /// The master volume (0 to 100) of the Core Audio endpoint MMDeviceID, following changes made elsewhere
    /// </summary>
    public class WindowsVolumeSlider : Slider
    {
        private string _mmDeviceId;
        private AudioEndpointVolume _endpointVolume;
        /// <summary>
        /// True while ShowVolume moves the slider, so OnValueChanged does not write the endpoint's
        /// own value back to it.
        /// </summary>
        private bool _bUpdateUI = false;

        public WindowsVolumeSlider()
        {
            Minimum = 0;
            Maximum = 100;
        }

        public string MMDeviceID
        {
            get { return _mmDeviceId; }
            set
            {
                _mmDeviceId = value;
                _endpointVolume = FollowEndpoint(_endpointVolume, value, HandleVolumeNotification);
                if (_endpointVolume != null)
                {
                    ShowVolume(_endpointVolume.MasterVolumeLevelScalar);
                }
            }
        }

        // The volume of the endpoint mmDeviceId, whose changes go to handler instead of the previous endpoint's
        internal static AudioEndpointVolume FollowEndpoint(AudioEndpointVolume endpointVolume, string mmDeviceId, AudioEndpointVolumeNotificationDelegate handler)
        {
            // Unsubscribing and disposing first stops the old endpoint's changes from reaching the
            // control once it follows another endpoint.
            if (endpointVolume != null)
            {
                endpointVolume.OnVolumeNotification -= handler;
                endpointVolume.Dispose();
            }
            using MMDeviceEnumerator deviceEnumerator = new MMDeviceEnumerator();
            // A null id follows nothing and returns null, which callers check before reading.
            endpointVolume = (mmDeviceId != null) ? deviceEnumerator.GetDevice(mmDeviceId).AudioEndpointVolume : null;
            if (endpointVolume != null)
            {
                endpointVolume.OnVolumeNotification += handler;
            }
            return endpointVolume;
        }

        private void HandleVolumeNotification(AudioVolumeNotificationData data)
        {
            Dispatcher.BeginInvoke(new Action(() => ShowVolume(data.MasterVolume)));
        }

        private void ShowVolume(float volumeScalar)
        {
            _bUpdateUI = true;
            // A scalar of 0.35 shows as 35; OnValueChanged turns 35 back into 0.35f.
            Value = volumeScalar * 100;
            _bUpdateUI = false;
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (!_bUpdateUI && _endpointVolume != null)
            {
                _endpointVolume.MasterVolumeLevelScalar = (float)(newValue / 100);
            }
        }
    }
}
