/*
 * Plays one audio file as a preview from a toggle button: a click starts playback of the file
 * named by File, a second click stops it, and the checked state follows whether the preview is
 * playing. The player is created on the first Loaded, so a click needs Loaded to have run. When
 * the player raises AudioStopped, the playing flag is cleared and the button is unchecked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AudioDeviceManager;
using System.IO;

namespace ZaldeNix
{
    public class PlayToggleButton : ToggleButton
    {
        private NahimicAudioPlayer _audioPlayer;

        // Flag to identify if an audio file is playing
        private bool _bIsAudioTestPlaying;

        public static readonly DependencyProperty FileProperty;

        static PlayToggleButton()
        {
            // Register Dependency Property
            FileProperty =
                DependencyProperty.Register("File", typeof(string), typeof(PlayToggleButton));

            // Override metadata
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PlayToggleButton),
                new FrameworkPropertyMetadata(typeof(ToggleButton))
            );
        }

        public string File
        {
            get { return (string)GetValue(FileProperty); }
            set { SetValue(FileProperty, value); }
        }

        public PlayToggleButton() : base()
        {
            this.Loaded += PlayToggleButton_Loaded;
            this.Click += PlayToggleButton_Click;
            IsEnabled = true;
        }

        /// <summary>
        /// Stops only when a preview is playing, so callers can call it at any time.
        /// </summary>
        public void Stop()
        {
            if (_bIsAudioTestPlaying)
            {
                _audioPlayer.Stop();
                _bIsAudioTestPlaying = false;
            }
        }

        private void PlayToggleButton_Loaded(object sender, RoutedEventArgs e)
        {
            // A reload keeps the player, and what it plays
            if (_audioPlayer == null)
            {
                _audioPlayer = new NahimicAudioPlayer();
                _audioPlayer.AudioStopped += AudioPlayer_AudioStopped;
                _bIsAudioTestPlaying = false;
            }

            // System.IO.File.Exists returns false for a null or empty path, so the button stays
            // disabled until File names an existing file; the check reruns on every Loaded.
            IsEnabled = System.IO.File.Exists(File);
        }

        private void AudioPlayer_AudioStopped(object sender, EventArgs e)
        {
            _bIsAudioTestPlaying = false;
            IsChecked = false;
        }

        /// <summary>
        /// The base ToggleButton has already flipped IsChecked before Click is raised, so the stop
        /// branch leaves the button unchecked and the play branch sets the state explicitly.
        /// </summary>
        private void PlayToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (_bIsAudioTestPlaying)
            {
                _audioPlayer.Stop();
                _bIsAudioTestPlaying = false;
            }
            else
            {
                try
                {
                    _audioPlayer.Load(File);
                    _audioPlayer.Play();
                    _bIsAudioTestPlaying = true;
                    IsChecked = true;
                }
                catch
                {
                    // A failed Load or Play undoes the toggle, so the button never shows checked
                    // without playback.
                    _bIsAudioTestPlaying = false;
                    IsChecked = false;
                }
            }
        }
    }
}
