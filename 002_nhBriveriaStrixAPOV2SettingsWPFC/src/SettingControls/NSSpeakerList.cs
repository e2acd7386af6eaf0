/*
 * Maps every speaker position of the 2.0, 4.0, 5.1 and 7.1 layouts to a default angle, a Nahimic
 * channel setting and an audio mask, and wraps each speaker in an object that plays test sounds on
 * a chosen audio device. Setting NSSpeaker.SpeakerId pulls the channel, radian angle and mask from
 * the static lookup class, so it must be set before those values are read. Play and StartLoopAudio
 * rebuild the speaker's player under a lock, and the start and stop paths set IsPlaying on the
 * linked button and adjust a play counter shared by all speakers.
 */
using NahimicSettingsControlLib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
    /// <summary>
    /// Static lookup tables keyed by ESpeakerId; each of the three switch methods covers the same
    /// twenty ids and throws for any other value.
    /// </summary>
    public static class ESpeakersDeflautValues
    {      
        
        /// <summary>
        /// Default angles in degrees: left speakers are positive, right speakers are their
        /// negation, and center and subwoofer sit at 0. The fields are public and writable, so a
        /// change affects only speakers whose SpeakerId is assigned afterwards.
        /// </summary>
        public static double FrontLeft20Angle = 30.0;
        public static double FrontRight20Angle = -30.0;
        public static double FrontLeft40Angle = 30.0;
        public static double FrontRight40Angle = -30.0;
        public static double RearLeft40Angle = 120.0;
        public static double RearRight40Angle = -120.0;
        public static double FrontLeft51Angle = 30.0;
        public static double FrontRight51Angle = -30.0;
        public static double Center51Angle = 0.0;
        public static double SubWoofer51Angle = 0.0;
        public static double RearLeft51Angle = 120.0;
        public static double RearRight51Angle = -120.0;
        public static double FrontLeft71Angle = 30.0;
        public static double FrontRight71Angle = -30.0;
        public static double Center71Angle = 0.0;
        public static double SubWoofer71Angle = 0.0;
        public static double RearLeft71Angle = 150.0;
        public static double RearRight71Angle = -150.0;
        public static double SideLeft71Angle = 90.0;
        public static double SideRight71Angle = -90.0;

        /// <summary>
        /// Returns the degree value of the matching field, read at call time rather than copied at
        /// startup.
        /// </summary>
        public static double GetDefaultAngle(ESpeakerId speakerId)
        {
            switch(speakerId)
            {
                case ESpeakerId.k_FrontLeft20:
                    return FrontLeft20Angle;
                case ESpeakerId.k_FrontRight20:
                    return FrontRight20Angle;
                case ESpeakerId.k_FrontLeft40:
                    return FrontLeft40Angle;
                case ESpeakerId.k_FrontRight40:
                    return FrontRight40Angle;
                case ESpeakerId.k_RearLeft40:
                    return RearLeft40Angle;
                case ESpeakerId.k_RearRight40:
                    return RearRight40Angle;
                case ESpeakerId.k_FrontLeft51:
                    return FrontLeft51Angle;
                case ESpeakerId.k_FrontRight51:
                    return FrontRight51Angle;
                case ESpeakerId.k_Center51:
                    return Center51Angle;
                case ESpeakerId.k_SubWoofer51:
                    return SubWoofer51Angle;
                case ESpeakerId.k_RearLeft51:
                    return RearLeft51Angle;
                case ESpeakerId.k_RearRight51:
                    return RearRight51Angle;
                case ESpeakerId.k_FrontLeft71:
                    return FrontLeft71Angle;
                case ESpeakerId.k_FrontRight71:
                    return FrontRight71Angle;
                case ESpeakerId.k_Center71:
                    return Center71Angle;
                case ESpeakerId.k_SubWoofer71:
                    return SubWoofer71Angle;
                case ESpeakerId.k_RearLeft71:
                    return RearLeft71Angle;
                case ESpeakerId.k_RearRight71:
                    return RearRight71Angle;
                case ESpeakerId.k_SideLeft71:
                    return SideLeft71Angle;
                case ESpeakerId.k_SideRight71:
                    return SideRight71Angle;
                default:
                    // Any id outside the twenty listed cases ends here, so callers such as the
                    // SpeakerId setter see an exception instead of a fallback angle.
                    throw new System.Exception("Unknowed SpeakerId");
            }
        }

        /// <summary>
        /// Converts the degree default to radians, for example -150 becomes -150 * π / 180 ≈ -2.618
        /// and 30 becomes about 0.5236.
        /// </summary>
        public static double GetDefaultRadAngle(ESpeakerId speakerId)
        {
            double angle = GetDefaultAngle(speakerId);
            return angle * System.Math.PI / 180.0;
        }

        /// <summary>
        /// Picks the Nahimic setting that identifies this speaker's channel.
        /// </summary>
        public static ENahimicSetting GetENahimicSetting(ESpeakerId speakerId)
        {
            switch (speakerId)
            {
                case ESpeakerId.k_FrontLeft20:
                    return ENahimicSetting.MFX_VIS_CHANNEL_FL2_0;
                case ESpeakerId.k_FrontRight20:
                    return ENahimicSetting.MFX_VIS_CHANNEL_FR2_0;
                // The four 4.0 speakers reuse the 5.1 front and rear channel settings, so a 4.0
                // speaker and its 5.1 counterpart resolve to the same setting.
                case ESpeakerId.k_FrontLeft40:
                    return ENahimicSetting.MFX_VIS_CHANNEL_FL5_1;
                case ESpeakerId.k_FrontRight40:
                    return ENahimicSetting.MFX_VIS_CHANNEL_FR5_1;
                case ESpeakerId.k_RearLeft40:
                    return ENahimicSetting.MFX_VIS_CHANNEL_RL5_1;
                case ESpeakerId.k_RearRight40:
                    return ENahimicSetting.MFX_VIS_CHANNEL_RR5_1;
                case ESpeakerId.k_FrontLeft51:
                    return ENahimicSetting.MFX_VIS_CHANNEL_FL5_1;
                case ESpeakerId.k_FrontRight51:
                    return ENahimicSetting.MFX_VIS_CHANNEL_FR5_1;
                case ESpeakerId.k_Center51:
                    return ENahimicSetting.MFX_VIS_CHANNEL_C5_1;
                case ESpeakerId.k_SubWoofer51:
                    return ENahimicSetting.MFX_VIS_CHANNEL_SUBWOOFER5_1;
                case ESpeakerId.k_RearLeft51:
                    return ENahimicSetting.MFX_VIS_CHANNEL_RL5_1;
                case ESpeakerId.k_RearRight51:
                    return ENahimicSetting.MFX_VIS_CHANNEL_RR5_1;
                case ESpeakerId.k_FrontLeft71:
                    return ENahimicSetting.MFX_VIS_CHANNEL_FL7_1;
                case ESpeakerId.k_FrontRight71:
                    return ENahimicSetting.MFX_VIS_CHANNEL_FR7_1;
                case ESpeakerId.k_Center71:
                    return ENahimicSetting.MFX_VIS_CHANNEL_C7_1;
                case ESpeakerId.k_SubWoofer71:
                    return ENahimicSetting.MFX_VIS_CHANNEL_SUBWOOFER7_1;
                case ESpeakerId.k_RearLeft71:
                    return ENahimicSetting.MFX_VIS_CHANNEL_RL7_1;
                case ESpeakerId.k_RearRight71:
                    return ENahimicSetting.MFX_VIS_CHANNEL_RR7_1;
                case ESpeakerId.k_SideLeft71:
                    return ENahimicSetting.MFX_VIS_CHANNEL_SL7_1;
                case ESpeakerId.k_SideRight71:
                    return ENahimicSetting.MFX_VIS_CHANNEL_SR7_1;
                default:
                    throw new System.Exception("Unknowed SpeakerId");
            }
        }

        /// <summary>
        /// Groups ids by layout: both 2.0 ids give k_STEREO, the four 4.0 ids k_QUADRI, the six 5.1
        /// ids k_5POINT1 and the eight 7.1 ids k_7POINT1.
        /// </summary>
        public static EAudioMask GetEAudioMask(ESpeakerId speakerId)
        {
            switch (speakerId)
            {
                case ESpeakerId.k_FrontLeft20:
                    return EAudioMask.k_STEREO;
                case ESpeakerId.k_FrontRight20:
                    return EAudioMask.k_STEREO;
                case ESpeakerId.k_FrontLeft40:
                    return EAudioMask.k_QUADRI;
                case ESpeakerId.k_FrontRight40:
                    return EAudioMask.k_QUADRI;
                case ESpeakerId.k_RearLeft40:
                    return EAudioMask.k_QUADRI;
                case ESpeakerId.k_RearRight40:
                    return EAudioMask.k_QUADRI;
                case ESpeakerId.k_FrontLeft51:
                    return EAudioMask.k_5POINT1;
                case ESpeakerId.k_FrontRight51:
                    return EAudioMask.k_5POINT1;
                case ESpeakerId.k_Center51:
                    return EAudioMask.k_5POINT1;
                case ESpeakerId.k_SubWoofer51:
                    return EAudioMask.k_5POINT1;
                case ESpeakerId.k_RearLeft51:
                    return EAudioMask.k_5POINT1;
                case ESpeakerId.k_RearRight51:
                    return EAudioMask.k_5POINT1;
                case ESpeakerId.k_FrontLeft71:
                    return EAudioMask.k_7POINT1;
                case ESpeakerId.k_FrontRight71:
                    return EAudioMask.k_7POINT1;
                case ESpeakerId.k_Center71:
                    return EAudioMask.k_7POINT1;
                case ESpeakerId.k_SubWoofer71:
                    return EAudioMask.k_7POINT1;
                case ESpeakerId.k_RearLeft71:
                    return EAudioMask.k_7POINT1;
                case ESpeakerId.k_RearRight71:
                    return EAudioMask.k_7POINT1;
                case ESpeakerId.k_SideLeft71:
                    return EAudioMask.k_7POINT1;
                case ESpeakerId.k_SideRight71:
                    return EAudioMask.k_7POINT1;
                default:
                    throw new System.Exception("Unknowed SpeakerId");
            }
        }
    }

    /// <summary>
    /// A plain List of speakers with no added behavior.
    /// </summary>
    public class NSSpeakerList:List<NSSpeaker>
    {
        public NSSpeakerList():base()
        {
        }
    }

    /// <summary>
    /// Ties one speaker position to its derived settings, its sound files, a target device and the
    /// button that shows its playing state.
    /// </summary>
    public class NSSpeaker
    {
        /// <summary>
        /// Registered with NSSpeaker as owner under the name NSSpkTooltip.
        /// </summary>
        public static readonly DependencyProperty NSSpkTooltipProperty =
          DependencyProperty.Register("NSSpkTooltip", typeof(object), typeof(NSSpeaker));

        /// <summary>
        /// Static, so it counts successful starts minus stops across all speaker instances
        /// together.
        /// </summary>
        private static int numAudioPlay = 0;

        private ESpeakerId speakerId;
        private ENahimicSetting nsAudioChannelSetting = ENahimicSetting.MFX_VIS_CHANNEL_FL2_0;
        /// <summary>
        /// Replaced by the radian default as soon as SpeakerId is assigned.
        /// </summary>
        private double defRadAngle = 30.0;
        private EAudioMask audioMask = EAudioMask.k_STEREO;
        private AudioDeviceManager.NahimicAudioPlayer audioPlayer = null;
      
        /// <summary>
        /// Setting the id recomputes channel setting, radian angle and mask from the lookup class.
        /// </summary>
        public ESpeakerId SpeakerId
        {
            get { return speakerId; }
            set
            {
                // The lookups run before speakerId is stored; an unknown id throws in the first
                // lookup, so none of the fields change.
                nsAudioChannelSetting = ESpeakersDeflautValues.GetENahimicSetting(value);
                defRadAngle = ESpeakersDeflautValues.GetDefaultRadAngle(value);
                audioMask = ESpeakersDeflautValues.GetEAudioMask(value);
                speakerId = value;
            }
        }
        public ENahimicSetting NSAudioChannelSetting { get { return nsAudioChannelSetting; } }
        public EAudioMask NSAudioMask { get { return audioMask; } }
        public string NSAudioFile { get; set; }
        public string NSLoopedAudioFile { get; set; }
        public double DefaultRadAngle { get { return defRadAngle; } }
        /// <summary>
        /// Current angle, kept apart from DefaultRadAngle and never set by the SpeakerId setter.
        /// </summary>
        public double NSRadAngle { get; set; }
        public string MMDeviceId { get; set; }        
        public NahimicSettingsSpeakerButton NSSpeakerButton { get; set; }
        public Object NSSpkTooltip { get; set; }

        public NSSpeaker() : base()
        {
            audioPlayer = new AudioDeviceManager.NahimicAudioPlayer();
        }


        /// <summary>
        /// Equality depends only on the channel setting, so two speakers with the same channel,
        /// such as FrontLeft40 and FrontLeft51, compare equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            NSSpeaker other = obj as NSSpeaker;
            return other != null && other.NSAudioChannelSetting.Equals(this.NSAudioChannelSetting);
            
        }

        /// <summary>
        /// Hashes the same field Equals compares, keeping equal speakers in the same hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return this.NSAudioChannelSetting.GetHashCode();
        }

        /// <summary>
        /// Plays NSAudioFile once on MMDeviceId by replacing the current player with a fresh
        /// non-looping one.
        /// </summary>
        public void Play()
        {
            bool started;
            // Any exception from stopping, loading, playing or updating the button is caught below
            // and ignored, so the method just returns.
            try
            {
                // The old player is stopped first; the disposal and swap then happen inside the
                // lock that the stop handler also takes.
                audioPlayer.Stop();
                lock (this)
                {
                    // The previous player is disposed before the field points at the new one, so
                    // only one player per speaker stays live.
                    audioPlayer.Dispose();
                    audioPlayer = new AudioDeviceManager.NahimicAudioPlayer();
                    audioPlayer.IsLooped = false;
                    audioPlayer.SetMMDevice(MMDeviceId);
                    audioPlayer.Load(NSAudioFile);
                    // The handler is attached to each new player, so its stop event clears the
                    // button state and lowers the counter.
                    audioPlayer.AudioStopped += NahimicAudioPlayer_AudioStopped;
                    started = audioPlayer.Play();
                    // Only a successful start marks the button as playing and raises the shared
                    // counter.
                    if (started)
                    {
                        audioStarted();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same rebuild as Play, but with IsLooped set and NSLoopedAudioFile as the source.
        /// </summary>
        public void StartLoopAudio()
        {
            bool started;
            try
            {
                // With no looped file set, the method returns before touching the current player,
                // so any playback in progress continues.
                if (NSLoopedAudioFile == null)
                {
                    return;
                }
                audioPlayer.Stop();
                lock (this)
                {
                    audioPlayer.Dispose();
                    audioPlayer = new AudioDeviceManager.NahimicAudioPlayer();
                    audioPlayer.IsLooped = true;
                    audioPlayer.SetMMDevice(MMDeviceId);
                    audioPlayer.Load(NSLoopedAudioFile);
                    audioPlayer.AudioStopped += NahimicAudioPlayer_AudioStopped;
                    started = audioPlayer.Play();
                    if (started)
                    {
                        audioStarted();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops whichever player is current, looped or not, under the same lock used for
        /// rebuilding it.
        /// </summary>
        public void StopLoopAudio()
        {
            try
            {
                lock (this)
                {
                    audioPlayer.Stop();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Takes the lock so the stop bookkeeping does not interleave with a player being replaced
        /// in Play or StartLoopAudio.
        /// </summary>
        void NahimicAudioPlayer_AudioStopped(object sender, EventArgs e)
        {
            lock (this)
            {
                audioStopped();
            }
        }

        /// <summary>
        /// Requires NSSpeakerButton to be set; it runs inside Play's try block, so an exception
        /// from the button update is swallowed there.
        /// </summary>
        private void audioStarted()
        {
            numAudioPlay++;
            NSSpeakerButton.IsPlaying = true;
        }

        /// <summary>
        /// The counter is kept at zero or above even if more stops than starts arrive.
        /// </summary>
        private void audioStopped()
        {
            NSSpeakerButton.IsPlaying = false;
            if (numAudioPlay > 0)
            {
                numAudioPlay--;
            }
        }
    }

    /// <summary>
    /// A WPF Button that refers back to its speaker and exposes IsPlaying for the speaker to set.
    /// </summary>
    public class NahimicSettingsSpeakerButton : Button
    {
        public NSSpeaker Speaker { get; set; }

        /// <summary>
        /// Registered as a dependency property so bindings and triggers can react when playback
        /// starts or stops.
        /// </summary>
        public static readonly DependencyProperty IsPlayingProperty =
          DependencyProperty.Register("IsPlaying", typeof(bool), typeof(NahimicSettingsSpeakerButton));

        public bool IsPlaying
        {
            get { return (bool)GetValue(IsPlayingProperty); }
            set { SetValue(IsPlayingProperty, value); }
        }

        /// <summary>
        /// Sets IsPlaying to false explicitly and hooks the mouse handlers.
        /// </summary>
        public NahimicSettingsSpeakerButton():base()
        {
            IsPlaying = false;

            this.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.SpeakerMouseDown);
            this.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.SpeakerMouseUp);

            // Passing true as handledEventsToo lets these handlers receive left-button events even
            // after Button has marked them handled.
            this.AddHandler(NahimicSettingsSpeakerButton.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(this.SpeakerMouseDown), true);
            this.AddHandler(NahimicSettingsSpeakerButton.MouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler(this.SpeakerMouseUp), true);                        
          
        }

        private void SpeakerMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void SpeakerMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Plain flags with no logic here; nothing in this class sets or reads them.
        /// </summary>
        public bool IsDragging { get; set; }
        public bool IsMovable { get; set; }

    }
}
