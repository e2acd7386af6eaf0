/*
 * Shows one slider for each of eight speaker channels of the bound endpoint and keeps the sliders
 * and the endpoint's channel volumes in step both ways. A slider range of 0–100 maps to the
 * endpoint's 0.0–1.0 scalar. SetAudioDevice switches the endpoint's volume-notification
 * subscription and reloads the sliders. Device-driven slider writes set _bUpdateUI, so the
 * ValueChanged handlers do not write those values back to the device.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NAudio.CoreAudioApi;

namespace UISonicStudioSC
{
    /// <summary>
    /// Interaction logic for ChannelMixer.xaml
    /// </summary>
    public partial class ChannelMixer : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The bound endpoint; the volume-notification subscription is always tied to this
        /// instance.
        /// </summary>
        private MMDevice _MMDevice = null;
        /// <summary>
        /// True while code, not the user, is setting slider values; SetChannelVolume ignores
        /// changes made during that time.
        /// </summary>
        private bool _bUpdateUI = false;

        public ChannelMixer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passing the same device does nothing. Otherwise the old handler is removed before the
        /// swap, so the previous endpoint stops updating the sliders. Null leaves every slider
        /// disabled at zero.
        /// </summary>
        public void SetAudioDevice(AudioDeviceManager.AudioDevice audiodevice)
        {
            MMDevice device = (audiodevice != null) ? audiodevice.GetMMDevice() : null;

            if(_MMDevice != device)
            {
                if(_MMDevice != null)
                    _MMDevice.AudioEndpointVolume.OnVolumeNotification -= HandleVolumeNotification;
                _MMDevice = device;
                InitializeAudioDevice();
                if(_MMDevice != null)
                    _MMDevice.AudioEndpointVolume.OnVolumeNotification += HandleVolumeNotification;
            }
        }

        private void InitializeAudioDevice() 
        {
            _bUpdateUI = true;

            // The array order matches the channel indexes used by the slider handlers: 0 front
            // left, 1 front right, 2 center, 3 subwoofer, 4 rear left, 5 rear right, 6 side left,
            // 7 side right.
            System.Windows.Controls.Slider[] slidervolumes = new System.Windows.Controls.Slider[]
                                                    {   
                                                        SliderVolumeFrontLeft,
                                                        SliderVolumeFrontRight,
                                                        SliderVolumeCenter,
                                                        SliderVolumeSubwoofer,
                                                        SliderVolumeRearLeft,
                                                        SliderVolumeRearRight,
                                                        SliderVolumeSideLeft,
                                                        SliderVolumeSideRight
                                                    };


            if (_MMDevice != null)
            {
                AudioEndpointVolumeChannels channels = _MMDevice.AudioEndpointVolume.Channels;
                int channelCount = channels.Count;
                // Example: a stereo endpoint has two channels, so the two front sliders are
                // enabled and the other six are disabled at zero. Channels beyond the eighth get
                // no slider.
                for (int i = 0; i < slidervolumes.Length; ++i)
                {
                    if (channelCount > i)
                    {
                        slidervolumes[i].IsEnabled = true;
                        // A scalar of 0.5 shows as 50.
                        slidervolumes[i].Value = channels[i].VolumeLevelScalar * 100;
                    }
                    else
                    {
                        slidervolumes[i].IsEnabled = false;
                        slidervolumes[i].Value = 0;
                    }
                }
            }
            else
            {
                for (int i = 0; i < slidervolumes.Length; ++i)
                {
                    slidervolumes[i].IsEnabled = false;
                    slidervolumes[i].Value = 0;
                }
            }

            _bUpdateUI = false;
        }

        /// <summary>
        /// The notification callback only starts a worker thread, which then waits on a synchronous
        /// Invoke to update sliders on the UI thread. Sliders for channels the notification does
        /// not report keep their current values and enabled state.
        /// </summary>
        public void HandleVolumeNotification(AudioVolumeNotificationData data)
        {
            Thread worker = new Thread(delegate()
            {
                Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    _bUpdateUI = true;

                    System.Windows.Controls.Slider[] slidervolumes = new System.Windows.Controls.Slider[]
                                                    {   
                                                        SliderVolumeFrontLeft,
                                                        SliderVolumeFrontRight,
                                                        SliderVolumeCenter,
                                                        SliderVolumeSubwoofer,
                                                        SliderVolumeRearLeft,
                                                        SliderVolumeRearRight,
                                                        SliderVolumeSideLeft,
                                                        SliderVolumeSideRight
                                                    };


                    for (int i = 0; i < slidervolumes.Length; ++i)
                    {
                        if (data.Channels > i)
                        {
                            slidervolumes[i].Value = data.ChannelVolume[i] * 100;
                        }
                    }
                    _bUpdateUI = false;
                }));
            });
            // Turns off the runtime's eager cleanup of COM wrappers for this worker thread before
            // it starts.
            worker.DisableComObjectEagerCleanup();
            worker.Start();
        }

        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unbinding first removes the volume handler and disables the sliders, so a hidden
            // mixer gets no further updates.
            SetAudioDevice(null);
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Writes only when the index is below the endpoint's channel count. Example: slider 75
        /// sets scalar 0.75. _MMDevice is assumed to be set whenever the user can move a slider,
        /// which holds because sliders stay disabled while no device is bound.
        /// </summary>
        private void SetChannelVolume(int channelindex, float fValue)
        {
            if (_bUpdateUI)
                return;

            if (_MMDevice.AudioEndpointVolume.Channels.Count > channelindex)
            {
                _MMDevice.AudioEndpointVolume.Channels[channelindex].VolumeLevelScalar = fValue/100f;
            }
        }

        private void SliderVolumeSideLeft_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetChannelVolume(6, (float)SliderVolumeSideLeft.Value);
        }

        private void SliderVolumeRearLeft_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetChannelVolume(4, (float)SliderVolumeRearLeft.Value);
        }

        private void SliderVolumeFrontLeft_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetChannelVolume(0, (float)SliderVolumeFrontLeft.Value);
        }

        private void SliderVolumeCenter_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetChannelVolume(2, (float)SliderVolumeCenter.Value);
        }

        private void SliderVolumeSubwoofer_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetChannelVolume(3, (float)SliderVolumeSubwoofer.Value);
        }

        private void SliderVolumeFrontRight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetChannelVolume(1, (float)SliderVolumeFrontRight.Value);
        }

        private void SliderVolumeRearRight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetChannelVolume(5, (float)SliderVolumeRearRight.Value);
        }

        private void SliderVolumeSideRight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetChannelVolume(7, (float)SliderVolumeSideRight.Value);
        }
    }
}
