/*
 * Provides the ROG 7.1 box API as stubs with fixed answers: initialization reports failure, the
 * firmware version is empty, the device reads as speaker type with 7.1 headphone mode off, volumes
 * read 0, mutes read false, and every setter does nothing.
 */
using System;

namespace UISonicStudioSC
{
    class ROG71BoxControlLib
    {
        /// <summary>
        /// Returning false signals that no box control was set up.
        /// </summary>
        public static bool InitializeROG71BoxControl(MainWindow mainWindow) { return false; }
        public static void UninitializeROG71BoxControl() { }
        public static String GetFWVersion()
        {
            String version = "";
            
            return version;
        }
        public static bool IsSpeakerType() { return true; }
        public static void SetSpeakerHeadphoneType(bool AIsSpeaker) { }
        public static bool IsHP71ModeEnabled() { return false; }
        public static double GetPlaybackVolume(ROG71ChannelIndex AChannelIndex) { return 0; }
        public static void SetPlaybackVolume(ROG71ChannelIndex AChannelIndex, double AVolume, Boolean ASetCtrlBox) { }
        public static bool GetPlaybackMute(ROG71ChannelIndex AChannelIndex) { return false; }
        public static void SetPlaybackMute(ROG71ChannelIndex AChannelIndex, bool AMute) { }
        public static double GetRecordingVolume(ROG71ChannelIndex AChannelIndex) { return 0; }
        public static void SetRecordingVolume(ROG71ChannelIndex AChannelIndex, double AVolume, Boolean ASetCtrlBox) { }
        public static bool GetRecordingMute(ROG71ChannelIndex AChannelIndex) { return false; }
        public static void SetRecordingMute(ROG71ChannelIndex AChannelIndex, bool AMute) { }
    }
}
