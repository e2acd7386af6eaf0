/*
 * Lays out one clickable button per speaker of a channel layout on a square canvas, and each
 * button plays the test sound through its own speaker model. Setting NSAudioMask rebuilds
 * everything: it empties the speaker list and the canvas, sizes the canvas from NSSpeakersRadius,
 * and adds each ESpeakerId that ESpeakersDeflautValues.GetEAudioMask puts in that layout.
 * MMDeviceID is pushed into the existing speakers and copied into speakers added later, so the two
 * properties can be set in either order.
 */
using System;
using System.IO;
using System.Windows.Controls;

namespace ZaldeNix
{
    /// <summary>
    /// The real speakers of the output's channel layout NSAudioMask, at their default angles,
    /// each playing its test sound on the device MMDeviceID when clicked
    /// </summary>
    public class NahimicSettings3DSpeakersReal : UserControl
    {
        // Shipped beside the program
        public static readonly string TestSoundFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SpeakerTest.wav");

        private readonly Canvas _canvas = new Canvas();
        /// <summary>
        /// Holds the models of the speakers whose buttons are on _canvas; the two are cleared and
        /// filled together.
        /// </summary>
        private readonly NSSpeakerList _speakers = new NSSpeakerList();
        private EAudioMask _audioMask;
        private string _mmDeviceId;

        /// <summary>
        /// Read only while NSAudioMask is being set, so a new radius takes effect at the next mask
        /// assignment.
        /// </summary>
        public double NSSpeakersRadius { get; set; } = 80;

        public NahimicSettings3DSpeakersReal()
        {
            Content = _canvas;
        }

        public EAudioMask NSAudioMask
        {
            get { return _audioMask; }
            set
            {
                _audioMask = value;
                _speakers.Clear();
                _canvas.Children.Clear();
                // With the default radius of 80, the canvas is 160 by 160 and its center is at
                // (80, 80).
                _canvas.Width = _canvas.Height = NSSpeakersRadius * 2.0;
                foreach (ESpeakerId speakerId in Enum.GetValues(typeof(ESpeakerId)))
                {
                    if (ESpeakersDeflautValues.GetEAudioMask(speakerId) == value)
                    {
                        AddSpeaker(speakerId);
                    }
                }
            }
        }

        public string MMDeviceID
        {
            get { return _mmDeviceId; }
            set
            {
                _mmDeviceId = value;
                foreach (NSSpeaker s in _speakers)
                {
                    s.MMDeviceId = value;
                }
            }
        }

        private void AddSpeaker(ESpeakerId speakerId)
        {
            NSSpeaker speaker = new NSSpeaker();
            speaker.SpeakerId = speakerId;
            speaker.MMDeviceId = _mmDeviceId;
            speaker.NSAudioFile = TestSoundFile;

            NahimicSettingsSpeakerButton button = new NahimicSettingsSpeakerButton();
            button.Speaker = speaker;
            speaker.NSSpeakerButton = button;
            button.Click += (sender, e) => speaker.Play();

            // Front is up and angles turn counterclockwise, as in NahimicSettings3DSpeakersVirtual; the subwoofer sits inside, off the center speaker
            bool isSubWoofer = speakerId == ESpeakerId.k_SubWoofer51 || speakerId == ESpeakerId.k_SubWoofer71;
            double radius = isSubWoofer ? NSSpeakersRadius / 2 : NSSpeakersRadius;
            // Angle 0 with radius 80 gives left 80 and top 0; these values place the button's
            // top-left corner, not its center.
            Canvas.SetLeft(button, NSSpeakersRadius - radius * Math.Sin(speaker.DefaultRadAngle));
            Canvas.SetTop(button, NSSpeakersRadius - radius * Math.Cos(speaker.DefaultRadAngle));

            _speakers.Add(speaker);
            _canvas.Children.Add(button);
        }
    }
}
