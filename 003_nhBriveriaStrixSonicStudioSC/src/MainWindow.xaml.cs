/*
 * Drives the main window of an audio control panel built on WPF and NAudio. It lists the product's
 * render and capture endpoints, keeps the selected devices' format, volume, mute and loopback
 * controls in step, and passes user changes to the device and effect libraries and COM classes.
 * Initialize runs once on Loaded: it fills the device sets, picks devices, builds the format combo
 * boxes and plugin panels, then registers an MMDeviceNotification that is given this window, which
 * exposes public methods such as HandleDefaultRenderDeviceChanged; Uninitialize undoes it once.
 * While code writes control values, the shared flags _bUpdateUI and _bMuteAudioFormatComboBoxes
 * are raised so change handlers do not send those values back, and popups are shown one at a time
 * through ShowPopupWin.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Input;
using NahimicSettingsControlLib;
using AudioDeviceManagerLib;
using CMediaDriverAPICOMDllLib;

using Microsoft.Win32;

using AudioDeviceManager;
using System.Threading;
using DranoTia;
using ZaldeNix;

namespace UISonicStudioSC
{
   /// <summary>
   /// Interaction logic for MainWindow.xaml
   /// </summary>
   public partial class MainWindow : Window
   {
      /// <summary>
      /// Set at the end of Initialize and cleared by the first Uninitialize. Both Unloaded and
      /// dispatcher shutdown call Uninitialize, so its teardown runs only once, and never before
      /// the enumerator exists.
      /// </summary>
      private bool m_IsInit = false;            // Flag if windows is init
      /// <summary>
      /// Last known default render endpoint ID. HandleDefaultRenderDeviceChanged compares against
      /// it to skip repeated reports of the same device, and ForceUpdateRenderAudioDeviceData falls
      /// back to it when choosing a device.
      /// </summary>
      private string _sDefaultRenderDeviceID = "";      // default render device Id

      /// <summary>
      /// Rebuilt by UpdateRenderAudioDeviceList, which disposes the previous set's devices before
      /// replacing it; the set is bound as ItemsSource of RenderDeviceListBox.
      /// </summary>
      public HashSet<AudioDevice> RenderDevices;
      /// <summary>
      /// Same lifecycle as RenderDevices, for CaptureDeviceListBox; Initialize relies on it being
      /// non-null when CheckIfHasActiveInputDevice runs.
      /// </summary>
      public HashSet<AudioDevice> CaptureDevices;
      /// <summary>
      /// Built for the selected render device in UpdateAudioDeviceData and set to null when no
      /// active render device is selected; every combo-box builder falls back to an empty list when
      /// it is null.
      /// </summary>
      private AudioDeviceFormatEnumerator _audioFormatEnumerator;

      /// <summary>
      /// Created in Initialize and kept for the window's life, because Uninitialize unregisters the
      /// callback on it and DynamicAddRenderAudioDevice resolves device IDs through it.
      /// </summary>
      private MMDeviceEnumerator _mmDeviceEnumerator;
      private MMDeviceNotification _mmDeviceNotification;

      /// <summary>
      /// True while UpdateAudioDeviceData refills the three format combo boxes, so their
      /// SelectionChanged handlers return at once instead of pushing the displayed format back to
      /// the device.
      /// </summary>
      private bool _bMuteAudioFormatComboBoxes = false;
      /// <summary>
      /// Whether any capture device reports IsActive; SelectMicLineIn uses its change from false to
      /// true to show the mic/line-in popup only once.
      /// </summary>
      private bool _bHasActiveInputDevice = false;
      /// <summary>
      /// Mirrors the real-time preview toggle; while true, MicGrid stays disabled even for an
      /// active microphone.
      /// </summary>
      private bool _bTempDisableCaptureEffect = false;

      /// <summary>
      /// Created lazily by ActivateDeviceTimer and reused; it acts as a one-shot timer because its
      /// tick handler stops it.
      /// </summary>
      private DispatcherTimer _tmrDeviceTimer;
      /// <summary>
      /// Created only when AppInfo.SupportROGControl is true and null otherwise, which
      /// OnROGControlOnOffChecked checks.
      /// </summary>
      private NahimicSettingsOnOff ROGControlOnOff;

      /// <summary>
      /// Raised while code writes control values; the ROG71, raid-mode, Dolby and render-list
      /// handlers check it so programmatic changes are not sent back to the device.
      /// </summary>
      public bool _bUpdateUI = false;
      #region UI Resource methods
      #region ChannelConfig
      /// <summary>
      /// Combo-box item for a channel count. ToString supplies the displayed label and Equals
      /// compares counts, so a freshly built item can match a previous selection.
      /// </summary>
      private class ChannelConfig
      {
         public int ChannelCount { get; set; }

         public ChannelConfig(int channelCount)
         {
            ChannelCount = channelCount;
         }
         /// <summary>
         /// Maps 2, 4, 6 and 8 channels to labels; any other count, e.g. 3, shows as "Unknown".
         /// </summary>
         public override string ToString()
         {
            if (ChannelCount == 2)
               return "Stereo";
            if (ChannelCount == 4)
               return "4.0";
            if (ChannelCount == 6)
               return "5.1";
            if (ChannelCount == 8)
               return "7.1";

            return "Unknown";
         }
         /// <summary>
         /// Value equality on ChannelCount; a null or non-ChannelConfig argument yields false.
         /// </summary>
         public override bool Equals(object obj)
         {
            if (obj is ChannelConfig)
            {
               ChannelConfig config = (ChannelConfig)obj;
               return config.ChannelCount == this.ChannelCount;
            }
            return false;
         }
         public override int GetHashCode()
         {
            return base.GetHashCode();
         }
      }
      #endregion
      #region SampleRate
      /// <summary>
      /// Combo-box item for a sample rate in Hz, shown in kHz; UpdateSampleRateComboBoxItemsSource
      /// relies on Equals to keep the selected rate when the list is rebuilt.
      /// </summary>
      private class SampleRate
      {
         public int Rate { get; set; }

         public SampleRate(int rate)
         {
            Rate = rate;
         }
         /// <summary>
         /// Only the six rates offered as candidates to AudioDeviceFormatEnumerator have labels;
         /// e.g. 32000 shows as "Unknown".
         /// </summary>
         public override string ToString()
         {
            if (Rate == 44100)
               return "44.1 kHz";
            if (Rate == 48000)
               return "48 kHz";
            if (Rate == 88200)
               return "88.2 kHz";
            if (Rate == 96000)
               return "96 kHz";
            if (Rate == 176400)
               return "176.4 kHz";
            if (Rate == 192000)
               return "192 kHz";
            return "Unknown";
         }
         /// <summary>
         /// Equal when Rate matches; null or other types give false, which is how a missing old
         /// selection ends up unmatched.
         /// </summary>
         public override bool Equals(object obj)
         {
            if (obj is SampleRate)
            {
               SampleRate rate = (SampleRate)obj;
               return rate.Rate == this.Rate;
            }
            return false;
         }
         public override int GetHashCode()
         {
            return base.GetHashCode();
         }
      }
      #endregion

      #region BitDepth
      /// <summary>
      /// Combo-box item for a bit depth; UpdateBitDepthsComboBoxItemsSource uses Equals to reselect
      /// the previous depth.
      /// </summary>
      private class BitDepth
      {
         public int Depth { get; set; }

         public BitDepth(int depth)
         {
            Depth = depth;
         }
         /// <summary>
         /// Only 16, 24 and 32 have labels; any other depth shows "Unknown".
         /// </summary>
         public override string ToString()
         {
            if (Depth == 16)
               return "16 bits";
            if (Depth == 24)
               return "24 bits";
            if (Depth == 32)
               return "32 bits";

            return "Unknown";
         }
         public override bool Equals(object obj)
         {
            if (obj is BitDepth)
            {
               BitDepth depth = (BitDepth)obj;
               return depth.Depth == this.Depth;
            }
            return false;
         }
         public override int GetHashCode()
         {
            return base.GetHashCode();
         }
      }
      #endregion

      #endregion

      #region Window Events
      /// <summary>
      /// Only builds the XAML tree; device and plugin setup waits for Window_Loaded so the named
      /// controls exist.
      /// </summary>
      public MainWindow()
      {
         InitializeComponent();
      }

      /// <summary>
      /// DataContext is set before Initialize so XAML bindings to the window's public members
      /// resolve against this instance.
      /// </summary>
      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         this.DataContext = this;
         Initialize();
      }

      /// <summary>
      /// Uninitialize can safely be reached again from Dispatcher_ShutdownStarted because m_IsInit
      /// is cleared on the first call.
      /// </summary>
      private void Window_Unloaded(object sender, RoutedEventArgs e)
      {
         Uninitialize();
      }

      //
      // Handle window quit event
      // 
      void Dispatcher_ShutdownStarted(object sender, EventArgs e)
      {
         Uninitialize();
      }

      //
      // Check for out of bounds location
      // 
      private void CheckForWinLoc()
      {
         // Clamps only negative coordinates to 0; a window past the right or bottom edge is left
         // where it is. Example: Left = -120 becomes 0, Left = 3000 stays 3000.
         Left = Left < 0 ? 0 : Left;
         Top = Top < 0 ? 0 : Top;
      }
      #endregion

      #region Initialize
      /// <summary>
      /// Order matters: AppInfo is initialized before any AppInfo query below, the custom UI before
      /// the device lists, and both device sets must exist before CheckSupportedDevice,
      /// CheckIfHasActiveInputDevice and the UpdateAudioDeviceData calls read them.
      /// </summary>
      private void Initialize()
      {
         AppInfo.Initialize();
         // With this subscription Uninitialize also runs when the dispatcher shuts down without
         // the window's Unloaded event; Uninitialize removes it again.
         this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;

         // Make sure the window is in bounds
         CheckForWinLoc();

         // Some Windows NT version and AppsideUCP only supports AppUserModelID in shortcut
         Win32Helpers.Shell.SetCurrentProcessExplicitAppUserModelID("ObroDorcomputer.Inc.nhBriveriaStrix");

         // Check Strix power status
         CheckStrixPowerStatus();

         // Shows or hides the ROG71 panels from AppInfo; later steps such as UpdateCustomFeatures
         // read that visibility.
         InitializeCustomUI();

         // Must come before UpdateAudioDeviceData(Capture), since it loads
         // _bTempDisableCaptureEffect, which decides whether MicGrid is enabled.
         InitializePhoebusBoxControl();

         // Fill the lists of render and capture devices
         UpdateRenderAudioDeviceList();
         // Unlike the render update this call has no surrounding catch; reading CaptureDevices in
         // CheckIfHasActiveInputDevice below depends on it having succeeded.
         UpdateCaptureAudioDeviceList();

         // Check if there is a supported output device
         CheckSupportedDevice(true, false);

         // Check if there is an active capture device
         // Initial state for eMicrophone and eLineLevel. This state will be updated in SelectMicLineIn call
         CheckIfHasActiveInputDevice();

         // Update all UI elements values from selected devices
         UpdateAudioDeviceData(DataFlow.Render);
         // Fills the format combo boxes and per-device controls for whatever ChooseDefaultDevice
         // selected during the list updates above.
         UpdateAudioDeviceData(DataFlow.Capture);

         // Points the eight VU meters at the current default render endpoint.
         UpdateGlobalVUMeters();

         UpdateCustomFeatures();

         // Allocate some Audio endpoint notifications
         _mmDeviceNotification= new MMDeviceNotification(this);
         // Registration follows the filling of all lists and controls, so endpoint notifications
         // delivered through this object find them ready.
         _mmDeviceEnumerator = new MMDeviceEnumerator();
         MMDevice mmDevice = _mmDeviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
         // Stored so HandleDefaultRenderDeviceChanged can ignore a report for the device that is
         // already default.
         _sDefaultRenderDeviceID = mmDevice.ID;
         mmDevice = null;

         // Undone in Uninitialize, which is why that method needs m_IsInit to know this enumerator
         // exists.
         _mmDeviceEnumerator.RegisterEndpointNotificationCallback(_mmDeviceNotification);

         // Runs after the render list is filled because InitializeStrixRaidMode checks the render
         // devices for virtual surround support.
         InitializeAdvancedPlugins();

         // Initialize ROG71 UI
         InitializeROG71BoxControl();

         // Set last, so an exception earlier in Initialize leaves m_IsInit false and Uninitialize
         // does nothing.
         m_IsInit = true;
      }

      /// <summary>
      /// Each initializer sets its plugin's Visibility, and the panel's visibility below is
      /// computed from those results, so the three calls must come first.
      /// </summary>
      private void InitializeAdvancedPlugins()
      {
         InitializeSonicRadar();
         InitializeStrixRaidMode();
         InitializeDolbyHomeTheater();

         // InitializeSonicRadar sets SonicRadarPlugin to Visible unconditionally, so the first
         // operand holds whenever this runs after it.
         AdvancedPlugInStackPanel.Visibility = (SonicRadarPlugin.Visibility == System.Windows.Visibility.Visible ||
             StrixRaidModePlugin.Visibility == System.Windows.Visibility.Visible ||
             DolbyPlugin.Visibility == this.Visibility) ?
             System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
      }

      /// <summary>
      /// Releases the raid-mode and ROG71 libraries first, then unregisters the endpoint callback
      /// and removes the shutdown subscription.
      /// </summary>
      private void Uninitialize()
      {
         if (m_IsInit)
         {
            m_IsInit = false;

            UninitializeStrixRaidMode();

            // Free the ROG71 box control stuff
            UninitializeROG71BoxControl();

            _mmDeviceEnumerator.UnregisterEndpointNotificationCallback(_mmDeviceNotification);
            this.Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
         }
      }

      /// <summary>
      /// With the ROG71 panel, the generic list boxes, volume controls, format grid and tuning
      /// grids are hidden (Hidden keeps their layout space; only the two gap rows shrink to 10) and
      /// the ROG71 switch and panels take their place; otherwise only the ROG71 items are hidden.
      /// </summary>
      private void InitializeCustomUI()
      {
         if (AppInfo.UseROG71DevicePanel())
         {
            RenderDeviceListBox.Visibility = System.Windows.Visibility.Hidden;
            PlaybackVolumePanel.Visibility = System.Windows.Visibility.Hidden;
            PlaybackVolumeSlider.Visibility = System.Windows.Visibility.Hidden;
            PlaybackConfigurationTextBlock.Visibility = System.Windows.Visibility.Hidden;
            FormatGrid.Visibility = System.Windows.Visibility.Hidden;
            OutputDeviceGap.Height = 10;
            CaptureDeviceListBox.Visibility = System.Windows.Visibility.Hidden;
            RecordingVolumePanel.Visibility = System.Windows.Visibility.Hidden;
            RecordVolumeSlider.Visibility = System.Windows.Visibility.Hidden;
            InputDeviceGap.Height = 10;
            ROG71SpkHpSwitch.Visibility = System.Windows.Visibility.Visible;
            ROG71BoxControlPanel.Visibility = System.Windows.Visibility.Visible;
            ROG71RecordingPanel.Visibility = System.Windows.Visibility.Visible;
            TuningEffectsGrid.Visibility = System.Windows.Visibility.Hidden;
            VirtualSurroundTestZoneGrid.Visibility = System.Windows.Visibility.Hidden;
         }
         else
         {
            ROG71SpkHpSwitch.Visibility = System.Windows.Visibility.Hidden;
            ROG71BoxControlPanel.Visibility = System.Windows.Visibility.Hidden;
            ROG71RecordingPanel.Visibility = System.Windows.Visibility.Hidden;
         }
      }

      /// <summary>
      /// ROG71BoxControlPanel's visibility serves as the sign that the ROG71 layout is active; the
      /// selected render item passed on may be null if nothing was selected.
      /// </summary>
      private void UpdateCustomFeatures()
      {
         // Sent the selected device to the custom device SpkHpSwitch to indicate when this feature is available
         if (ROG71BoxControlPanel.Visibility == Visibility.Visible)
         {
            AudioDevice audioDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;
            ROG71SpkHpSwitch.SetAudioDevice(audioDevice);
         }
      }
      #endregion

      #region ROG71 custom box stuff

      /// <summary>
      /// On success each mute box and slider gets its channel index as Tag, so the shared handlers
      /// below know which channel to address; the recording pair uses the master index. On failure
      /// the ROG71 switch and panels are disabled whatever their visibility.
      /// </summary>
      private void InitializeROG71BoxControl()
      {
         if (ROG71BoxControlLib.InitializeROG71BoxControl(this))
         {
            // Set controls's tags
            ROG71PlaybackMuteCheckbox.Tag = ROG71ChannelIndex.Index_Master;
            ROG71PlaybackVolumeSlider.Tag = ROG71ChannelIndex.Index_Master;

            ROG71FrontMuteCheckbox.Tag = ROG71ChannelIndex.Index_Front;
            ROG71FrontVolumeSlider.Tag = ROG71ChannelIndex.Index_Front;

            ROG71CenterMuteCheckbox.Tag = ROG71ChannelIndex.Index_Center;
            ROG71CenterVolumeSlider.Tag = ROG71ChannelIndex.Index_Center;

            ROG71SubwooferMuteCheckbox.Tag = ROG71ChannelIndex.Index_Subwoofer;
            ROG71SubwooferVolumeSlider.Tag = ROG71ChannelIndex.Index_Subwoofer;

            ROG71SideMuteCheckbox.Tag = ROG71ChannelIndex.Index_Side;
            ROG71SideVolumeSlider.Tag = ROG71ChannelIndex.Index_Side;

            ROG71RearMuteCheckbox.Tag = ROG71ChannelIndex.Index_Rear;
            ROG71RearVolumeSlider.Tag = ROG71ChannelIndex.Index_Rear;

            ROG71RecordingMuteCheckbox.Tag = ROG71ChannelIndex.Index_Master;
            ROG71RecordingVolumeSlider.Tag = ROG71ChannelIndex.Index_Master;

            // Values are read from the box only after the Tags are set, because slider
            // ValueChanged handlers fired by these writes look up the Tag.
            UpdateROG71BoxControl();
         }
         else
         {
            ROG71SpkHpSwitch.IsEnabled = false;
            ROG71BoxControlPanel.IsEnabled = false;
            ROG71RecordingPanel.IsEnabled = false;
         }
      }

      private void UninitializeROG71BoxControl()
      {
         ROG71BoxControlLib.UninitializeROG71BoxControl();
      }

      /// <summary>
      /// _bUpdateUI wraps the reads so the mute handlers skip writes and the volume handlers pass
      /// commit = false while the controls are loaded from the box.
      /// </summary>
      private void UpdateROG71BoxControl()
      {
         _bUpdateUI = true;

         ROG71SpkHpSwitch.IsSpeakerType = ROG71BoxControlLib.IsSpeakerType();
         UpdateROG71PlaybackMuteAndVolume();
         UpdateROG71RecordingMuteAndVolume();

         _bUpdateUI = false;
      }

      /// <summary>
      /// Public and does not raise _bUpdateUI itself; UpdateROG71BoxControl provides that guard, so
      /// a caller outside it would have the mute handlers write the values straight back.
      /// </summary>
      public void UpdateROG71PlaybackMuteAndVolume()
      {
         /// Check if speaker type or 7.1 headphone mode is activated
         bool isHP71ModeEnabled = ROG71BoxControlLib.IsSpeakerType() || ROG71BoxControlLib.IsHP71ModeEnabled();

         // The master mute is always read from the box; channel mutes are read only when the
         // speaker type or 7.1 headphone mode is on.
         ROG71PlaybackMuteCheckbox.IsChecked = ROG71BoxControlLib.GetPlaybackMute(ROG71ChannelIndex.Index_Master);
         // When the mode is off, !isHP71ModeEnabled is true, so each channel box shows checked
         // without querying the box; e.g. headphone type with 7.1 off shows all five channel mutes
         // checked, and below they are disabled.
         ROG71FrontMuteCheckbox.IsChecked = !isHP71ModeEnabled || ROG71BoxControlLib.GetPlaybackMute(ROG71ChannelIndex.Index_Front);
         ROG71CenterMuteCheckbox.IsChecked = !isHP71ModeEnabled || ROG71BoxControlLib.GetPlaybackMute(ROG71ChannelIndex.Index_Center);
         ROG71SubwooferMuteCheckbox.IsChecked = !isHP71ModeEnabled || ROG71BoxControlLib.GetPlaybackMute(ROG71ChannelIndex.Index_Subwoofer);
         ROG71SideMuteCheckbox.IsChecked = !isHP71ModeEnabled || ROG71BoxControlLib.GetPlaybackMute(ROG71ChannelIndex.Index_Side);
         ROG71RearMuteCheckbox.IsChecked = !isHP71ModeEnabled || ROG71BoxControlLib.GetPlaybackMute(ROG71ChannelIndex.Index_Rear);

         // Channel mutes are only available in speaker or 7.1 headphone mode
         ROG71FrontMuteCheckbox.IsEnabled = isHP71ModeEnabled;
         ROG71CenterMuteCheckbox.IsEnabled = isHP71ModeEnabled;
         ROG71SubwooferMuteCheckbox.IsEnabled = isHP71ModeEnabled;
         ROG71SideMuteCheckbox.IsEnabled = isHP71ModeEnabled;
         ROG71RearMuteCheckbox.IsEnabled = isHP71ModeEnabled;

         // Volumes for all six channels are read whatever the mode, so sliders keep the box's
         // stored values even while their mutes are disabled.
         ROG71PlaybackVolumeSlider.Value = ROG71BoxControlLib.GetPlaybackVolume(ROG71ChannelIndex.Index_Master);
         ROG71FrontVolumeSlider.Value = ROG71BoxControlLib.GetPlaybackVolume(ROG71ChannelIndex.Index_Front);
         ROG71CenterVolumeSlider.Value = ROG71BoxControlLib.GetPlaybackVolume(ROG71ChannelIndex.Index_Center);
         ROG71SubwooferVolumeSlider.Value = ROG71BoxControlLib.GetPlaybackVolume(ROG71ChannelIndex.Index_Subwoofer);
         ROG71SideVolumeSlider.Value = ROG71BoxControlLib.GetPlaybackVolume(ROG71ChannelIndex.Index_Side);
         ROG71RearVolumeSlider.Value = ROG71BoxControlLib.GetPlaybackVolume(ROG71ChannelIndex.Index_Rear);
      }

      private void UpdateROG71RecordingMuteAndVolume()
      {
         ROG71RecordingMuteCheckbox.IsChecked = ROG71BoxControlLib.GetRecordingMute(ROG71ChannelIndex.Index_Master);
         ROG71RecordingVolumeSlider.Value = ROG71BoxControlLib.GetRecordingVolume(ROG71ChannelIndex.Index_Master);
      }

      /// <summary>
      /// IsSpeakerType is also set by code in UpdateROG71BoxControl; the _bUpdateUI check keeps
      /// that from being sent back as a user change.
      /// </summary>
      private void ROG71SpkHpSwitch_SpeakerTypeChanged(object sender, EventArgs e)
      {
         if (_bUpdateUI == false)
         {
            ROG71BoxControlLib.SetSpeakerHeadphoneType(ROG71SpkHpSwitch.IsSpeakerType);
         }
      }

      /// <summary>
      /// Shared by all ROG71 playback mute boxes; the Tag set in InitializeROG71BoxControl picks
      /// the channel, and a sender without a channel Tag is ignored.
      /// </summary>
      private void ROG71PlaybackMuteCheckbox_Checked(object sender, RoutedEventArgs e)
      {
         if (_bUpdateUI == false)
         {
            if (sender is CheckBox && ((CheckBox)sender).Tag is ROG71ChannelIndex)
            {
               ROG71ChannelIndex channelIndex = (ROG71ChannelIndex)((CheckBox)sender).Tag;
               ROG71BoxControlLib.SetPlaybackMute(channelIndex, true);
            }
         }
      }

      private void ROG71PlaybackMuteCheckbox_Unchecked(object sender, RoutedEventArgs e)
      {
         if (_bUpdateUI == false)
         {
            if (sender is CheckBox && ((CheckBox)sender).Tag is ROG71ChannelIndex)
            {
               ROG71ChannelIndex channelIndex = (ROG71ChannelIndex)((CheckBox)sender).Tag;
               ROG71BoxControlLib.SetPlaybackMute(channelIndex, false);
            }
         }
      }

      /// <summary>
      /// Unlike the mute handlers, this one always forwards the value and only varies commit: false
      /// during programmatic updates, true for user moves. Sliders whose Tag is not yet set, before
      /// InitializeROG71BoxControl, send nothing.
      /// </summary>
      private void ROG71PlaybackVolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         bool commit = false;

         if (_bUpdateUI == false)
         {
            commit = true;
         }

         if (sender is Slider && ((Slider)sender).Tag is ROG71ChannelIndex)
         {
            ROG71ChannelIndex channelIndex = (ROG71ChannelIndex)((Slider)sender).Tag;
            double volume = ((Slider)sender).Value;
            ROG71BoxControlLib.SetPlaybackVolume(channelIndex, volume, commit);
         }
      }

      /// <summary>
      /// Recording counterpart of the playback mute handler; only the master channel is tagged on
      /// the recording controls.
      /// </summary>
      private void ROG71RecordingMuteCheckbox_Checked(object sender, RoutedEventArgs e)
      {
         if (_bUpdateUI == false)
         {
            if (sender is CheckBox && ((CheckBox)sender).Tag is ROG71ChannelIndex)
            {
               ROG71ChannelIndex channelIndex = (ROG71ChannelIndex)((CheckBox)sender).Tag;
               ROG71BoxControlLib.SetRecordingMute(channelIndex, true);
            }
         }
      }

      private void ROG71RecordingMuteCheckbox_Unchecked(object sender, RoutedEventArgs e)
      {
         if (_bUpdateUI == false)
         {
            if (sender is CheckBox && ((CheckBox)sender).Tag is ROG71ChannelIndex)
            {
               ROG71ChannelIndex channelIndex = (ROG71ChannelIndex)((CheckBox)sender).Tag;
               ROG71BoxControlLib.SetRecordingMute(channelIndex, false);
            }
         }
      }

      /// <summary>
      /// Applies the same commit rule as the playback slider handler, to the recording volume.
      /// </summary>
      private void ROG71RecordingVolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         bool commit = false;

         if (_bUpdateUI == false)
         {
            commit = true;
         }

         if (sender is Slider && ((Slider)sender).Tag is ROG71ChannelIndex)
         {
            ROG71ChannelIndex channelIndex = (ROG71ChannelIndex)((Slider)sender).Tag;
            double volume = ((Slider)sender).Value;
            ROG71BoxControlLib.SetRecordingVolume(channelIndex, volume, commit);
         }
      }
      #endregion

      #region PhoebusBox's ROG Control Button
      /// <summary>
      /// The toggle is built in code, styled from resources and added to ROGControlCheckboxGrid;
      /// Checked and Unchecked share one handler that reads State.
      /// </summary>
      private void InitializePhoebusBoxControl()
      {
         if (AppInfo.SupportROGControl())
         {
            ROGControlPlugin.Visibility = System.Windows.Visibility.Visible;

            /// On Phoebus board, the ROG control button contains the "Real time preview" option.
            /// Add some toggle button here
            ROGControlOnOff = new NahimicSettingsOnOff();
            ROGControlOnOff.NSetting = ENahimicSetting.kMicRealtimePreview;
            ROGControlOnOff.Style = Util.GetResourceStyle("PluginNSOnOffStyle");
            ROGControlOnOff.ToolTip = Util.GetResourceString("Title_ROG_Control");
            ROGControlOnOff.HorizontalAlignment = HorizontalAlignment.Center;
            ROGControlOnOff.VerticalAlignment = VerticalAlignment.Center;
            ROGControlOnOff.Checked += OnROGControlOnOffChecked;
            ROGControlOnOff.Unchecked += OnROGControlOnOffChecked;
            ROGControlCheckboxGrid.Children.Add(ROGControlOnOff);

            // Seeds the capture-effect lock from the stored setting, so MicGrid starts in the
            // right state when Initialize later calls UpdateAudioDeviceData(Capture).
            _bTempDisableCaptureEffect = NahimicSettingsLibUtil.GetGlobalStoreBoolState(ENahimicSetting.kMicRealtimePreview);
         }
         else
         {
            ROGControlPlugin.Visibility = System.Windows.Visibility.Hidden;
         }
      }
      #endregion

      #region Custom Window styles
      /// <summary>
      /// Lets the borderless header drag the window; DragMove needs the left button held down,
      /// which this event ensures.
      /// </summary>
      private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         this.DragMove();
      }

      private void MinimizeButton_Click(object sender, RoutedEventArgs e)
      {
         WindowState = WindowState.Minimized;
      }

      private void CloseButton_Click(object sender, RoutedEventArgs e)
      {
         this.Close();
      }
      /// <summary>
      /// The about text is rebuilt each time before the control is shown through ShowPopupWin.
      /// </summary>
      private void AboutButton_Click(object sender, RoutedEventArgs e)
      {
         AboutInfoControl.InitializeAboutText();
         ShowPopupWin(AboutInfoControl);
      }

      /// <summary>
      /// Steps are rebuilt on every click from the current layout, so the highlighted rectangles
      /// follow resizing and hidden panels; the effects step covers the union of the two grids.
      /// </summary>
      private void TutorialButton_Click(object sender, RoutedEventArgs e)
      {
         // One step per area, each over where the area is laid out now
         Tutorial.Steps.Clear();
         AddTutorialStep(GetTutorialArea(RenderDeviceListBox), "Output devices: choose the output; right-click it for its options");
         AddTutorialStep(GetTutorialArea(CaptureDeviceListBox), "Input devices: choose the input; right-click it for its options");
         AddTutorialStep(GetTutorialArea(ProfileStackPanel), "Profiles: choose, add, delete, export, import or reset the profile of the effects");
         AddTutorialStep(Rect.Union(GetTutorialArea(AudioEnhancementGrid), GetTutorialArea(TuningAndMicGrid)), "Effects: turn each on or off and set its level");
         AddTutorialStep(GetTutorialArea(AdvancedPlugInStackPanel), "Plug-ins: Sonic Radar and the other advanced features");
         ShowPopupWin(Tutorial);
      }

      /// <summary>
      /// Converts the element's own bounds to MainGrid coordinates; the element must be a
      /// descendant of MainGrid, and a collapsed element yields a zero-size rectangle.
      /// </summary>
      private Rect GetTutorialArea(FrameworkElement area)
      {
         return area.TransformToAncestor(MainGrid).TransformBounds(new Rect(area.RenderSize));
      }

      /// <summary>
      /// Example with MainGrid 600 high: area bottom 500 gives 540 &lt;= 600, so the 400x40 text
      /// box starts at 500; area bottom 580 gives 620 &gt; 600, so it starts at area.Top - 40.
      /// </summary>
      private void AddTutorialStep(Rect area, string text)
      {
         // The text below the area, or above it when there is no room below
         double textTop = (area.Bottom + 40 <= MainGrid.ActualHeight) ? area.Bottom : area.Top - 40;
         Tutorial.Steps.Add(new UITutorialStepInfo(area, text, new Rect(area.Left, textTop, 400, 40)));
      }

      /// <summary>
      /// The popup last opened through ShowPopupWin, hidden when the next one opens; popups closed
      /// directly elsewhere stay recorded here.
      /// </summary>
      private object previousPopup;

      /// <summary>
      /// The mixer opens only for a selected, active render device; otherwise the click does
      /// nothing.
      /// </summary>
      private void ButtonConfigPlaybackVolume_Click(object sender, RoutedEventArgs e)
      {
         AudioDevice audioDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;
         if (audioDevice != null && audioDevice.State == DeviceState.Active)
         {
            ChannelMixerControl.SetAudioDevice(audioDevice);
            ShowPopupWin(ChannelMixerControl);
         }
      }

      /// <summary>
      /// The record mixer receives the whole capture set rather than only the selected device.
      /// </summary>
      private void ButtonConfigRecordVolume_Click(object sender, RoutedEventArgs e)
      {
         RecordMixerControl.SetAudioDeviceList(CaptureDevices);
         ShowPopupWin(RecordMixerControl);
      }

      /// <summary>
      /// A UITutorial is collapsed on close while other popups are only hidden and keep their
      /// layout space; the new popup then becomes previousPopup. Opening the same popup twice hides
      /// it and shows it again.
      /// </summary>
      private void ShowPopupWin(object currentPopup)
      {
         if (previousPopup != null)
         {
            if (previousPopup is UITutorial)
               (previousPopup as UITutorial).Visibility = Visibility.Collapsed;
            else
               (previousPopup as FrameworkElement).Visibility = Visibility.Hidden;
         }
         previousPopup = currentPopup;
         if (currentPopup is UITutorial)
            (currentPopup as UITutorial).Visibility = Visibility.Visible;
         else
            (currentPopup as FrameworkElement).Visibility = Visibility.Visible;
      }
      /// <summary>
      /// Same dragging as Header_MouseLeftButtonDown, for the other header element.
      /// </summary>
      private void HeaderGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         this.DragMove();
      }
      #endregion

      #region Custom Window helpers
      /// <summary>
      /// Replacing a window-level resource updates every DynamicResource reference to that key; any
      /// exception from the assignment is swallowed.
      /// </summary>
      private void UpdateCurrentResource(string AResName, Object ANewResource)
      {
         try
         {
            this.Resources[AResName] = ANewResource;
         }
         catch { }
      }
      #endregion

      // Update the render audio device list from the audio device enumerator
      public void UpdateRenderAudioDeviceList()
      {
         // Old devices are disposed before the set is replaced, so nothing may keep using items of
         // the previous set after this call.
         MMDeviceEnumerator devEnum = new MMDeviceEnumerator();

         if (RenderDevices != null)
         {
            foreach (AudioDevice renderDevice in RenderDevices)
            {
               renderDevice.Dispose();
            }
         }
         RenderDevices = new HashSet<AudioDevice>();


         try
         {
            string deviceSpeakerFilterName = null, deviceHeadphoneFilterName = null;
            // Active, disabled and unplugged endpoints are listed so inactive devices can still be
            // shown and activated from the list; endpoints that are not present are left out.
            MMDeviceCollection allMmDevices = devEnum.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active | DeviceState.Disabled | DeviceState.Unplugged);
            foreach (MMDevice mmDevice in allMmDevices)
            {
               // Create an extended AudioDevice and add it to the beginning of the list
               AudioDevice audioDevice = new AudioDevice(mmDevice);
               // Endpoints that fail the product filter are disposed at once, since they are never
               // stored.
               if (FilterRenderAudioDevice(audioDevice))
               {
                  // Impedance control is attached only when AppInfo enables it; the Phoebus
                  // variant overrides the three levels with 0, 10 and 20.
                  if (AppInfo.SupportCMediaImpedance())
                  {
                     Common.CMediaImpedanceController impedanceController = new Common.CMediaImpedanceController(audioDevice);
                     if (AppInfo.UsePhoebusCMediaImpedance())
                     {
                        // Phoebus CMedia impedance uses 0%, 10% and 20% ...
                        impedanceController.LowImpedanceLevel = 0;
                        impedanceController.MediumImpedanceLevel = 10;
                        impedanceController.HighImpedanceLevel = 20;
                     }

                     audioDevice.ImpedanceController = impedanceController;
                  }
                  RenderDevices.Add(audioDevice);
               }
               else
               {
                  audioDevice.Dispose();
               }
            }

            ((ToolTip)this.Resources["RenderDeviceItemTooltip"]).SetResourceReference(ContentProperty,
                RenderDevices.Count == 1 ? "Set_Device_As_Default_Tooltip" : "Output_Device_Tooltip");

            // Items.Refresh is needed because a HashSet raises no collection-change notifications
            // for the list box.
            RenderDeviceListBox.ItemsSource = RenderDevices;
            RenderDeviceListBox.Items.Refresh();
            // An empty ID selects the device flagged IsDefault, falling back to the first active
            // one.
            ChooseDefaultDevice(DataFlow.Render, "");

            deviceSpeakerFilterName = null;
            deviceHeadphoneFilterName = null;

            // Takes the FilterName of the first speaker device found; it becomes the template for
            // a headphone device that has no filter name of its own.
            foreach (AudioDevice device in RenderDevices.ToList())
            {
               if (device.Type == EAudioDeviceType.Speakers)
               {
                  deviceSpeakerFilterName = device.FilterName;
                  break;
               }
            }

            // Only the first headphone device is examined, whatever the outcome, because of the
            // break after the type match.
            foreach (AudioDevice device in RenderDevices.ToList())
            {
               if (device.Type == EAudioDeviceType.Headphones)
               {
                  if (device.FilterName == null && deviceSpeakerFilterName != null)
                  {
                     string strCurrOutputDevFilterName = null;
                     // The new name is the speaker name cut after its last backslash plus the
                     // headphone suffix, and a name starting with '{' also loses its first four
                     // characters. For the sample name without a backslash below, LastIndexOf
                     // returns -1, Substring(0, 0) is empty and the result is the suffix alone.
                     if (deviceSpeakerFilterName[0].Equals('{'))
                     {
                        // eg: {ed1b888b-ac15-4635-8c3c-9094e2e2ac67}\wave_8709086562,{28A4FF4D-3157-48A6-9D24-9C4D16D06452},0000
                        strCurrOutputDevFilterName = (deviceSpeakerFilterName.Substring(4, deviceSpeakerFilterName.LastIndexOf("\\") + 1 - 4)) + ProductInfos.CMediaImpedanceControllerInfos.g_strHp;
                     }
                     else
                     {
                        // eg: wave01pc,{28A4FF4D-3157-48A6-9D24-9C4D16D06452},0000
                        strCurrOutputDevFilterName = (deviceSpeakerFilterName.Substring(0, deviceSpeakerFilterName.LastIndexOf("\\") + 1)) + ProductInfos.CMediaImpedanceControllerInfos.g_strHp;
                     }


                     device.FilterName = strCurrOutputDevFilterName;
                  }
                  break;
               }
            }

         }
         catch { }

      }

      // Update the capture audio device list from the audio device enumerator
      public void UpdateCaptureAudioDeviceList()
      {
         // There is no try block here, unlike the render update, so an enumeration failure reaches
         // the caller.
         MMDeviceEnumerator devEnum = new MMDeviceEnumerator();

         // Dispose old audio devices first
         if (CaptureDevices != null)
         {
            foreach (AudioDevice captureDevice in CaptureDevices)
            {
               captureDevice.Dispose();
            }
         }
         // Create a new list of audio devices
         CaptureDevices = new HashSet<AudioDevice>();
         MMDeviceCollection allMmDevices = devEnum.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active | DeviceState.Disabled | DeviceState.Unplugged);
         foreach (MMDevice mmDevice in allMmDevices)
         {
            // Create an extended AudioDevice and add it to the beginning of the list
            AudioDevice audioDevice = new AudioDevice(mmDevice);
            if (FilterCaptureAudioDevice(audioDevice))
            {
               CaptureDevices.Add(audioDevice);
            }
            else
            {
               audioDevice.Dispose();
            }
         }

         // modify UI
         UpdateCurrentResource("CaptureDeviceSelectionVisibility",
             (CaptureDevices.Count > 1 && AppInfo.SupportCaptureDeviceSelection()) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);

         ((ToolTip)this.Resources["CaptureDeviceItemTooltip"]).SetResourceReference(ContentProperty,
             CaptureDevices.Count == 1 ? "Set_Device_As_Default_Tooltip" : "Input_Device_Tooltip");

         // Bound after the selection-visibility and tooltip resources are set; e.g. with one
         // capture device the selector is collapsed and the tooltip uses the set-as-default text,
         // while two devices show the selector only if AppInfo allows it.
         CaptureDeviceListBox.ItemsSource = CaptureDevices;
         CaptureDeviceListBox.Items.Refresh();
         ChooseDefaultDevice(DataFlow.Capture, "");
      }

      /// <summary>
      /// Keeps only endpoints that pass AudioDevice.isProductDevice for the fixed property key; the
      /// capture filter and the AudioDevice overload below apply the same test.
      /// </summary>
      public bool FilterRenderAudioDevice(AudioDevice audioDevice)
      {
         PropertyKey productDeviceKey = new PropertyKey(new Guid("833c3b6E-9227-11e4-b4a9-0800200c9a66"), 0);
         if (audioDevice.isProductDevice(productDeviceKey))
         {
            // Strix series filter
            return true;
         }
         return false;
      }
      public bool FilterCaptureAudioDevice(AudioDevice audioDevice)
      {
         PropertyKey productDeviceKey = new PropertyKey(new Guid("833c3b6E-9227-11e4-b4a9-0800200c9a66"), 0);
         if (audioDevice.isProductDevice(productDeviceKey))
         {
            // Strix series filter
            return true;
         }
         return false;
      }
      public bool FilterAudioDevice(AudioDevice audioDevice)
      {
         PropertyKey productDeviceKey = new PropertyKey(new Guid("833c3b6E-9227-11e4-b4a9-0800200c9a66"), 0);
         if (audioDevice.isProductDevice(productDeviceKey))
         {
            // Strix series filter
            return true;
         }
         return false;
      }
      /// <summary>
      /// Reads the same property straight from the endpoint: true only when it exists and its
      /// value, cast to uint, equals 1. A missing key, a non-uint value or any other exception
      /// yields false.
      /// </summary>
      public bool FilterAudioDevice(MMDevice mmDevice)
      {
         PropertyKey productDeviceKey = new PropertyKey(new Guid("833c3b6E-9227-11e4-b4a9-0800200c9a66"), 0);
         var result = false;
         try
         {
            var property = mmDevice.Properties[productDeviceKey];
            if (property != null)
            {
               result = ((uint)property.Value) == 1;
            }
         }
         catch { }

         return result;
      }

      /// <summary>
      /// Selection order: with an empty ID the item flagged IsDefault, otherwise the item with that
      /// ID; if none matches, the first Active item by index; if no item is active the selection
      /// stays as it was.
      /// </summary>
      public void ChooseDefaultDevice(DataFlow dataFlow, string defaultDeviceID)
      {
         if (dataFlow == DataFlow.Render)
         {
            // Render selections made here are flagged, so RenderDeviceListBox_SelectionChanged
            // skips its activation logic but still refreshes the device data.
            _bUpdateUI = true;

            bool bFoundDevice = false;
            try
            {
               if (defaultDeviceID == "")
               {
                  foreach (AudioDevice item in RenderDeviceListBox.Items)
                  {
                     if (item.IsDefault)
                     {
                        RenderDeviceListBox.SelectedItem = item;
                        bFoundDevice = true;
                        break;
                     }
                  }
               }
               else
               {
                  foreach (AudioDevice item in RenderDeviceListBox.Items)
                  {
                     if (item.ID == defaultDeviceID)
                     {
                        RenderDeviceListBox.SelectedItem = item;
                        bFoundDevice = true;
                        break;
                     }
                  }
               }
               if (!bFoundDevice)
               {
                  for (int index = 0; index < RenderDeviceListBox.Items.Count; index++)
                  {
                     if (((AudioDevice)RenderDeviceListBox.Items[index]).State == DeviceState.Active)
                     {
                        RenderDeviceListBox.SelectedIndex = index;
                        break;
                     }
                  }
               }
            }
            catch { }
            // Reset after the catch, so an exception during selection cannot leave the flag
            // raised.
            _bUpdateUI = false;
         }
         else // dataFlow == DataFlow.Capture
         {
            // The capture branch raises no flag, so CaptureDeviceListBox_SelectionChanged runs its
            // full logic for these programmatic selections.
            bool bFoundDevice = false;
            try
            {
               if (defaultDeviceID == "")
               {
                  foreach (AudioDevice item in CaptureDeviceListBox.Items)
                  {
                     if (item.IsDefault)
                     {
                        CaptureDeviceListBox.SelectedItem = item;
                        bFoundDevice = true;
                        break;
                     }
                  }
               }
               else
               {
                  foreach (AudioDevice item in CaptureDeviceListBox.Items)
                  {
                     if (item.ID == defaultDeviceID)
                     {
                        CaptureDeviceListBox.SelectedItem = item;
                        bFoundDevice = true;
                        break;
                     }
                  }
               }
               if (!bFoundDevice)
               {
                  for (int index = 0; index < CaptureDeviceListBox.Items.Count; index++)
                  {
                     if (((AudioDevice)CaptureDeviceListBox.Items[index]).State == DeviceState.Active)
                     {
                        CaptureDeviceListBox.SelectedIndex = index;
                        break;
                     }
                  }
               }
            }
            catch
            {
               // Any exception falls back to the first item, whether or not it is active.
               CaptureDeviceListBox.SelectedIndex = 0;
            }


         }


      }

      /// <summary>
      /// A user pick of an inactive device tries to make it usable: speaker or headphone endpoints
      /// are enabled through COM if disabled, then set as the driver's output terminal; any other
      /// inactive pick, or a failure, goes back to the previous active selection or clears it.
      /// Device data is refreshed in every case, programmatic selections included.
      /// </summary>
      private void RenderDeviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         AudioDevice audioDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;
         if (_bUpdateUI == false)
         {
            if (audioDevice != null && audioDevice.State != DeviceState.Active)
            {
               // Try to change how device is state
               bool bNotDealWithDeviceChanged = true;
               try
               {
                  // Specific for phoebus box, we need to activate the output device first.
                  if ((audioDevice.Type == EAudioDeviceType.Speakers) ||
                      (audioDevice.Type == EAudioDeviceType.Headphones))
                  {
                     if (audioDevice.State == DeviceState.Disabled)
                     {
                        var audioDeviceMgrCOM = new AudioDeviceManagerCOMClass();
                        audioDeviceMgrCOM.SetDeviceState(audioDevice.ID, true);
                     }

                     // After enabling, the driver is switched to this terminal type; only reaching
                     // the next line without an exception marks the change as handled.
                     SetOutputDevice(audioDevice.Type);

                     bNotDealWithDeviceChanged = false;
                  }


               }
               catch { }

               if (bNotDealWithDeviceChanged)
               {
                  if (e.RemovedItems.Count > 0)
                  {
                     AudioDevice removedItem = (AudioDevice)e.RemovedItems[0];
                     if (removedItem != null && (removedItem.State == DeviceState.Active))
                     {
                        // Setting SelectedItem here raises this handler again for the restored
                        // item, which is active, so that call only refreshes the device data.
                        RenderDeviceListBox.SelectedItem = e.RemovedItems[0];
                     }
                  }
                  else
                  {
                     // With no previous item the selection is cleared; the nested call sees null
                     // and goes straight to the refresh.
                     RenderDeviceListBox.SelectedItem = null;
                  }
               }
            }
         }


         UpdateAudioDeviceData(DataFlow.Render);
      }

      /// <summary>
      /// Marking the event handled keeps a right click from changing the selection, so the context
      /// menu acts on its item without switching devices.
      /// </summary>
      private void RenderDeviceListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
      {
         // Disable the selectionn when right clicking the list box
         e.Handled = true;
      }

      /// <summary>
      /// No _bUpdateUI check: any selection of an inactive capture device, programmatic or not,
      /// goes back to the previous active item or clears the selection.
      /// </summary>
      private void CaptureDeviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         AudioDevice audioDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;
         if (audioDevice != null && audioDevice.State != DeviceState.Active)
         {
            if (e.RemovedItems.Count > 0)
            {
               AudioDevice removedItem = (AudioDevice)e.RemovedItems[0];
               if (removedItem != null && (removedItem.State == DeviceState.Active))
               {
                  CaptureDeviceListBox.SelectedItem = removedItem;
               }
            }
            else
            {
               CaptureDeviceListBox.SelectedItem = null;
            }
         }

         UpdateAudioDeviceData(DataFlow.Capture);
      }

      /// <summary>
      /// Public entry for default-device changes; repeated reports of the same ID are ignored,
      /// otherwise the list selection, VU meters and format controls follow the new default.
      /// </summary>
      public void HandleDefaultRenderDeviceChanged(string deviceid)
      {
         if (deviceid != _sDefaultRenderDeviceID)
         {
            _sDefaultRenderDeviceID = deviceid;

            ChooseDefaultDevice(DataFlow.Render, deviceid);
            UpdateGlobalVUMeters();
            UpdateAudioDeviceData(DataFlow.Render);
         }

      }

      /// <summary>
      /// Returns false when dynamic lists are not enabled or the ID is already present; otherwise
      /// returns true, even when GetDevice yields no device to add. The list box is not refreshed
      /// here.
      /// </summary>
      public bool DynamicAddRenderAudioDevice(string deviceid)
      {
         if (!AppInfo.SupportDynamicRenderDeviceList())
            return false;

         bool bExistDevice = false;
         foreach (AudioDevice device in RenderDevices.ToList())
         {
            if (device.ID == deviceid)
               bExistDevice = true;
         }

         if (!bExistDevice)
         {
            MMDevice mmDevice = _mmDeviceEnumerator.GetDevice(deviceid);
            if (mmDevice != null)
            {
               AudioDevice audioDevice = new AudioDevice(mmDevice);
               if (audioDevice != null)
               {
                  RenderDevices.Add(audioDevice);
               }
            }
         }

         return !bExistDevice;
      }
      /// <summary>
      /// Removes the first device with the given ID and returns true; returns false when dynamic
      /// lists are disabled or no device matches.
      /// </summary>
      public bool DynamicRemoveRenderAudioDevice(string deviceid)
      {
         if (!AppInfo.SupportDynamicRenderDeviceList())
            return false;

         foreach (AudioDevice device in RenderDevices.ToList())
         {
            if (device.ID == deviceid)
            {
               RenderDevices.Remove(device);
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Cases: the selected device has the ID and is active, so its data is refreshed; it has the
      /// ID but is inactive, nothing happens; another inactive device is selected, or none, so the
      /// stored default ID is reselected; another active device is selected, nothing happens.
      /// </summary>
      public void ForceUpdateRenderAudioDeviceData(string deviceid)
      {
         bool bNeedToChooseDevice = false;
         AudioDevice audioDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;

         if (audioDevice != null)
         {
            if (audioDevice.ID == deviceid)
            {
               if (audioDevice.State == DeviceState.Active)
               {
                  UpdateAudioDeviceData(DataFlow.Render);
               }
            }
            else if (audioDevice.State != DeviceState.Active)
            {
               bNeedToChooseDevice = true;
            }
         }
         else
         {
            bNeedToChooseDevice = true;
         }

         if (bNeedToChooseDevice)
         {
            ChooseDefaultDevice(DataFlow.Render, _sDefaultRenderDeviceID);
         }
         audioDevice = null;
      }

      /// <summary>
      /// Render path: for an active selection, rebuilds the format enumerator from fixed candidates
      /// (2, 4, 6 or 8 channels, six rates, 16 or 24 bits), refills the three combo boxes with
      /// their handlers muted, then binds volume, mute, 3D and mixer controls to the device ID.
      /// Capture path: binds volume and mute, reads the loopback state and enables controls by
      /// state and type.
      /// </summary>
      public void UpdateAudioDeviceData(DataFlow dataFlow)
      {
         if (dataFlow == DataFlow.Render)
         {
            AudioDevice audioDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;
            if (audioDevice != null && audioDevice.State == DeviceState.Active)
            {
               try
               {
                  this._audioFormatEnumerator = new AudioDeviceFormatEnumerator(
                     audioDevice,
                     new List<int>() { 2, 4, 6, 8 },
                     new List<int>() { 44100, 48000, 88200, 96000, 176400, 192000 },
                     new List<int>() { 16, 24 });

                  // Muting keeps the SelectionChanged handlers from calling SetAudioFormat while
                  // items are replaced; each builder reads the device's mixer format directly, so
                  // their order does not change the selections.
                  _bMuteAudioFormatComboBoxes = true;
                  UpdatePlaybackConfigurationComboBox(audioDevice);
                  UpdateSampleRateComboBox(audioDevice);
                  UpdateBitDepthsComboBox(audioDevice);
                  _bMuteAudioFormatComboBoxes = false;

                  PlaybackVolumeSlider.MMDeviceID = audioDevice.ID;
                  PlaybackMuteCheckbox.MMDeviceID = audioDevice.ID;

                  // Update3DNSControls throws for channel counts other than 2, 4, 6 or 8; the
                  // catch below then resets the mute flag, and the later steps in this block are
                  // skipped.
                  Update3DNSControls();
                  UpdateChannelMixer();

                  NahimicSettings3DSpeakersReal.MMDeviceID = audioDevice.ID;
                  NahimicSettings3DSpeakersVirtual.MMDeviceID = audioDevice.ID;
               }
               catch { _bMuteAudioFormatComboBoxes = false; }
            }
            else
            {
               // With no active selection there is no enumerator, so any later rebuild of the
               // format combos lists nothing.
               this._audioFormatEnumerator = null;
            }
            // Runs for every render update, active or not, since the title depends on the whole
            // render set.
            UpdateStrixRaidModeTitle();
         }
         else // dataFlow == DataFlow.Capture
         {
            AudioDevice audioDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;
            if (audioDevice != null)
            {
               RecordVolumeSlider.MMDeviceID = audioDevice.ID;
               RecordMuteCheckbox.MMDeviceID = audioDevice.ID;

               // Stays unchecked when the COM call fails.
               bool lineInLoopback = false;
               try
               {
                  var audioDeviceMgrCOM = new AudioDeviceManagerCOMClass();
                  audioDeviceMgrCOM.GetCaptureLoopbackState(audioDevice.ID, out lineInLoopback);
               }
               catch (COMException) { }

               MicLoopbackCheckbox.IsChecked = lineInLoopback;

               // Active microphone: MicGrid follows the capture-effect lock. Active line-level or
               // other type: MicGrid disabled. Inactive device: loopback, mixer button and MicGrid
               // all disabled.
               if (audioDevice.State == DeviceState.Active)
               {
                  MicLoopbackCheckbox.IsEnabled = true;
                  ButtonConfigRecordVolume.IsEnabled = true;
                  if (audioDevice.Type == EAudioDeviceType.Microphone)
                  {
                     MicGrid.IsEnabled = !_bTempDisableCaptureEffect;
                  }
                  else
                  {
                     MicGrid.IsEnabled = false;
                  }
               }
               else
               {
                  MicLoopbackCheckbox.IsEnabled = false;
                  ButtonConfigRecordVolume.IsEnabled = false;
                  MicGrid.IsEnabled = false;
               }
            }
            else
            {
               MicLoopbackCheckbox.IsChecked = false;
               MicLoopbackCheckbox.IsEnabled = false;
               ButtonConfigRecordVolume.IsEnabled = false;
               MicGrid.IsEnabled = false;
            }
         }
      }

      /// <summary>
      /// Public entry taking a device's new state. With fewer than two capture devices the popup is
      /// hidden and nothing else happens. An activation shows the mic/line-in popup only when no
      /// input was active before; any other state recomputes the flag and clears the capture
      /// selection if no input is still active.
      /// </summary>
      public void SelectMicLineIn(DeviceState dvState)
      {
         // Do nothging if device count < 2   (only mic)
         if (CaptureDevices == null ||
             CaptureDevices.Count < 2)
         {
            MicLineInPopUpMainBorder.Visibility = System.Windows.Visibility.Hidden;
            return;
         }
         if (dvState == DeviceState.Active)
         {
            if (_bHasActiveInputDevice == false)
            {
               _bHasActiveInputDevice = true;
               ShowPopupWin(MicLineInPopUpMainBorder);
            }
         }
         else
         {

            CheckIfHasActiveInputDevice();
            if (_bHasActiveInputDevice == false)
            {
               CaptureDeviceListBox.SelectedItem = null;
            }
         }
      }

      /// <summary>
      /// Scans all capture devices; an empty set leaves the flag false. CaptureDevices must not be
      /// null.
      /// </summary>
      private void CheckIfHasActiveInputDevice()
      {
         _bHasActiveInputDevice = false;
         foreach (AudioDevice device in CaptureDevices)
         {
            if (device.IsActive == true)
            {
               _bHasActiveInputDevice = true;
               break;
            }
         }
      }

      /// <summary>
      /// The null checks cover events raised while the XAML tree loads, before the lists exist; a
      /// COM failure leaves the device unchanged while the checkbox keeps what the user set.
      /// </summary>
      private void MicLoopbackCheckbox_Checked(object sender, RoutedEventArgs e)
      {
         if (CaptureDevices == null || CaptureDeviceListBox == null)
         {
            return;
         }
         AudioDevice audioDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;
         if (audioDevice != null)
         {
            try
            {
               var audioDeviceMgrCOM = new AudioDeviceManagerCOMClass();
               audioDeviceMgrCOM.SetCaptureLoopbackState(audioDevice.ID, true);
            }
            catch (COMException) { }

         }
      }

      /// <summary>
      /// Same guards as the Checked handler; this one turns loopback off.
      /// </summary>
      private void MicLoopbackCheckbox_Unchecked(object sender, RoutedEventArgs e)
      {
         if (CaptureDevices == null || CaptureDeviceListBox == null)
         {
            return;
         }
         AudioDevice audioDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;
         if (audioDevice != null)
         {
            try
            {
               var audioDeviceMgrCOM = new AudioDeviceManagerCOMClass();
               audioDeviceMgrCOM.SetCaptureLoopbackState(audioDevice.ID, false);
            }
            catch (COMException) { }

         }
      }

      private void MicLineInPopUpMicButton_Click(object sender, RoutedEventArgs e)
      {
         SelectInputDevice(EAudioDeviceType.Microphone);
      }

      private void MicLineInPopUpLineInButton_Click(object sender, RoutedEventArgs e)
      {
         SelectInputDevice(EAudioDeviceType.LineLevel);
      }

      /// <summary>
      /// The chosen type is enabled and made default for its data flow, and every other microphone
      /// or line-level device is disabled, so only one of the two stays active; other types are
      /// untouched. The flag is set before the COM calls.
      /// </summary>
      private void SelectInputDevice(EAudioDeviceType dvType)
      {
         // Close the MicLineInPopUp
         MicLineInPopUpMainBorder.Visibility = Visibility.Hidden;

         // Change the default input device
         if (CaptureDevices != null)
         {
            var audioDeviceMgrCOM = new AudioDeviceManagerCOMClass();
            foreach (AudioDevice device in CaptureDevices.ToList())
            {
               if (device.Type == EAudioDeviceType.Microphone ||
                   device.Type == EAudioDeviceType.LineLevel)
               {
                  if (device.Type == dvType)
                  {
                     _bHasActiveInputDevice = true;

                     // Active mic/linein
                     audioDeviceMgrCOM.SetDeviceState(device.ID, true);
                     // Set as default input device
                     audioDeviceMgrCOM.SetAsDefaultDevice(device.DataFlow, device.ID);
                  }
                  else
                  {
                     // Inactive linein/mic
                     audioDeviceMgrCOM.SetDeviceState(device.ID, false);
                  }
               }
            }
         }
      }

      /// <summary>
      /// The popup is hidden before the output terminal is switched.
      /// </summary>
      private void SpeakerHeadphonePopUpSpeakerButton_Click(object sender, RoutedEventArgs e)
      {
         SpeakerHeadphonePopUpMainBorder.Visibility = Visibility.Hidden;
         SetOutputDevice(EAudioDeviceType.Speakers);
      }

      private void SpeakerHeadphonePopUpHeadphoneButton_Click(object sender, RoutedEventArgs e)
      {
         SpeakerHeadphonePopUpMainBorder.Visibility = Visibility.Hidden;
         SetOutputDevice(EAudioDeviceType.Headphones);
      }

      /// <summary>
      /// Builds the topology filter name from the first speaker device's FilterName (cut after its
      /// last backslash plus the topology suffix, first four characters dropped for '{' names). The
      /// first render device of the requested type then triggers SetTerminalType with 2 for
      /// headphones or 1 for speakers.
      /// </summary>
      private void SetOutputDevice(EAudioDeviceType audiodevicetype)
      {
         string strCurrentOutputDevEndpointTopo = null;
         var cmediaDriver = new CMediaDriverAPICOMClass();

         if (cmediaDriver != null)
         {
            foreach (AudioDevice device in RenderDevices.ToList())
            {
               if (device.Type == EAudioDeviceType.Speakers)
               {
                  if (device.FilterName[0].Equals('{'))
                  {
                     // eg: {ed1b888b-ac15-4635-8c3c-9094e2e2ac67}\wave_8709086562,{28A4FF4D-3157-48A6-9D24-9C4D16D06452},0000
                     strCurrentOutputDevEndpointTopo = (device.FilterName.Substring(4, device.FilterName.LastIndexOf("\\") + 1 - 4)) + ProductInfos.CMediaImpedanceControllerInfos.g_strTopo;
                  }
                  else
                  {
                     // eg: wave01pc,{28A4FF4D-3157-48A6-9D24-9C4D16D06452},0000
                     strCurrentOutputDevEndpointTopo = (device.FilterName.Substring(0, device.FilterName.LastIndexOf("\\") + 1)) + ProductInfos.CMediaImpedanceControllerInfos.g_strTopo;
                  }


                  break;
               }

            }
            foreach (AudioDevice device in RenderDevices.ToList())
            {
               if (device.Type == audiodevicetype)
               {
                  if (device.Type == EAudioDeviceType.Headphones)
                  {
                     // Headphone terminal
                     cmediaDriver.SetTerminalType(strCurrentOutputDevEndpointTopo, 2);
                  }
                  else if (device.Type == EAudioDeviceType.Speakers)
                  {
                     // Speaker terminal
                     cmediaDriver.SetTerminalType(strCurrentOutputDevEndpointTopo, 1);
                  }
                  break;
               }
            }
         }
      }

      #region Supported device checks
      /// <summary>
      /// When the library reports the box unpowered, the shared WarningPopUp shows the power
      /// warning; CheckSupportedDevice reuses the same popup.
      /// </summary>
      private void CheckStrixPowerStatus()
      {
         if (!StrixRaidModeLib.CheckStrixBoxPowerStatus())
         {
            WarningPopUp.SetMainWindow(this);
            WarningPopUp.SetMessage(Util.GetResourceString("PowerWarningTitle"), Util.GetResourceString("PowerWarningMessage"));
            WarningPopUp.Visibility = Visibility.Visible;
         }
      }

      /// <summary>
      /// A supported device is any active render or capture endpoint in the filtered sets. Only a
      /// later check with checkdelay set and AppInfo asking for it waits 2 s on the timer; the
      /// first check and timer-driven checks show the warning at once.
      /// </summary>
      public void CheckSupportedDevice(bool firsttime, bool checkdelay)
      {
         if (!HasSupportedDevice())
         {
            // Wait a little before prompting, the device may still be arriving
            if (!firsttime && checkdelay && AppInfo.RequestDelayNoSupportedDevicePrompt())
            {
               ActivateDeviceTimer();
               return;
            }

            WarningPopUp.SetMainWindow(this);
            WarningPopUp.SetMessage(Util.GetResourceString("PowerWarningTitle"), Util.GetResourceString("NoSupportedDeviceMessage"));
            WarningPopUp.Visibility = Visibility.Visible;
         }
      }

      /// <summary>
      /// Evaluated over the current sets; an empty set counts as no device.
      /// </summary>
      private bool HasSupportedDevice()
      {
         return HasRenderDevice() || HasCaptureDevice();
      }

      private bool HasRenderDevice()
      {
         foreach (AudioDevice device in RenderDevices.ToList())
         {
            if (device.IsActive)
               return true;
         }
         return false;
      }

      private bool HasCaptureDevice()
      {
         foreach (AudioDevice device in CaptureDevices.ToList())
         {
            if (device.IsActive)
               return true;
         }
         return false;
      }

      /// <summary>
      /// A missing key gives null from the resource indexer and nothing plays; a resource of
      /// another type would make the cast throw.
      /// </summary>
      private void ShowStoryboard(string storyboardname)
      {
         Storyboard storyboard = (Storyboard)this.Resources[storyboardname];
         if (storyboard != null)
         {
            storyboard.Begin(this);
         }
      }

      /// <summary>
      /// Calling again while the timer runs stops and restarts it, so a burst of device changes
      /// delays the single check to 2 s after the last call.
      /// </summary>
      private void ActivateDeviceTimer()
      {
         if (_tmrDeviceTimer == null)
         {
            _tmrDeviceTimer = new DispatcherTimer();
            _tmrDeviceTimer.Tick += OnDeviceTimerTick;
            _tmrDeviceTimer.Interval = new TimeSpan(0, 0, 2);
         }
         else
         {
            _tmrDeviceTimer.Stop();
         }
         _tmrDeviceTimer.Start();
      }

      /// <summary>
      /// Stopping first makes the timer fire once; the recheck passes checkdelay false so it cannot
      /// schedule itself again.
      /// </summary>
      private void OnDeviceTimerTick(object sender, EventArgs e)
      {
         _tmrDeviceTimer.Stop();
         CheckSupportedDevice(false, false);
      }
      #endregion

      #region Profiles
      /// <summary>
      /// Any saved setting change flashes the profile-saved storyboard.
      /// </summary>
      private void ProfileComboBox_SettingChanged(object sender, Guid profileId, ENahimicSetting value)
      {
         ShowStoryboard("FlashProfileSavedStoryboard");
      }

      private void AddProfileButton_Click(object sender, RoutedEventArgs e)
      {
         ShowPopupWin(this.ProfileCopyControl);
      }

      /// <summary>
      /// Exports the selected profile's store to a .nsx2 file named after the profile. If the
      /// localized document-type resource is missing, FindResource throws and the fixed filter text
      /// is used. Cancelling the dialog writes nothing.
      /// </summary>
      private void ExportProfileButton_Click(object sender, RoutedEventArgs e)
      {
         Guid profileId = ProfilesSelectorComboBox.ProfileId;
         INSProfile profile;
         NahimicSettingsControl.s_NahimicSettings.OpenProfile(profileId, out profile);
         if (profile == null)
            return;

         string profileName;
         profile.GetName(out profileName);

         SaveFileDialog dialog = new SaveFileDialog();
         dialog.FileName = profileName;
         dialog.DefaultExt = ".nsx2";
         try
         {
            string documentType = (string)this.FindResource("PresetDocumentType");
            dialog.Filter = documentType + "|*.nsx2";
         }
         catch
         {
            dialog.Filter = "Profile|*.nsx2";
         }
         dialog.OverwritePrompt = true;
         dialog.ValidateNames = true;

         if (dialog.ShowDialog() == true)
         {
            INSStore store = null;
            profile.OpenStore(ref store);
            store.ExportToFile(dialog.FileName);
         }
      }

      /// <summary>
      /// Each chosen file is imported under its base file name. An existing profile of that name is
      /// overwritten after confirmation if it can be deleted, and refused with a message if not; a
      /// new name duplicates the profile held in profileId, renames the copy and imports into it.
      /// </summary>
      private void ImportProfileButton_Click(object sender, RoutedEventArgs e)
      {
         OpenFileDialog dialog = new OpenFileDialog();
         try
         {
            string documentType = (string)this.FindResource("PresetDocumentType");
            dialog.Filter = documentType + "|*.nsx2";
         }
         catch
         {
            dialog.Filter = "Profile|*.nsx2";
         }
         dialog.Multiselect = true;

         if (dialog.ShowDialog() == true)
         {
            INSControl nsControl = NahimicSettingsControl.s_NahimicSettings;
            // profileId is carried through the loop: IsProfilePresent overwrites it with a
            // matching profile's ID and a duplicate sets it to the new ID, so later duplicates
            // copy that profile and the final selection is the last ID stored. Example: importing
            // A (new) then B (existing, confirmed) ends with B selected.
            Guid profileId = ProfilesSelectorComboBox.ProfileId;
            bool bProfileImported = false;

            foreach (string fileName in dialog.FileNames)
            {
               string profileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
               bool canBeDeleted = true;
               if (IsProfilePresent(profileName, ref profileId, ref canBeDeleted))
               {
                  if (canBeDeleted)
                  {
                     string message;
                     try
                     {
                        message = (string)this.FindResource("PresetImportOverwriteMessage");
                     }
                     catch
                     {
                        message = "Do you want to replace this profile ?";
                     }

                     // The caption is the profile name; answering No leaves the profile unchanged,
                     // though profileId already points to it.
                     if (MessageBox.Show(message, profileName, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                     {
                        INSProfile existingProfile;
                        nsControl.OpenProfile(profileId, out existingProfile);
                        INSStore store = null;
                        existingProfile.OpenStore(ref store);
                        store.ImportFromFile(fileName);
                        bProfileImported = true;
                     }
                  }
                  else
                  {
                     MessageBox.Show(Util.GetResourceString("CannotOverwriteProfileMessage"), profileName);
                  }
               }
               else
               {
                  INSProfile newProfile;
                  nsControl.DuplicateProfile(profileId, out newProfile);
                  newProfile.SetName(profileName);
                  INSStore store = null;
                  newProfile.OpenStore(ref store);
                  store.ImportFromFile(fileName);
                  bProfileImported = true;
                  newProfile.GetId(ref profileId);
               }
            }

            // Only when at least one file was imported is the default application switched to the
            // profile with the last stored ID.
            if (bProfileImported)
            {
               // Select the last imported profile
               INSApplication application = null;
               nsControl.OpenDefaultApplication(out application);
               INSProfile importedProfile;
               nsControl.OpenProfile(profileId, out importedProfile);
               application.SetProfile(importedProfile);
            }
         }
      }

      /// <summary>
      /// Compares names exactly and case-sensitively and takes the first match, writing its ID and
      /// deletability into the ref arguments; with no match both arguments are left unchanged.
      /// </summary>
      private bool IsProfilePresent(string profileName, ref Guid profileId, ref bool canbeDeleted)
      {
         INSControl nsControl = NahimicSettingsControl.s_NahimicSettings;
         int profileCount = 0;
         nsControl.GetProfileCount(ref profileCount);

         List<INSProfile> profiles = new List<INSProfile>(profileCount);
         for (int index = 0; index < profileCount; index++)
         {
            INSProfile profile = null;
            nsControl.GetProfile(index, ref profile);
            profiles.Add(profile);
         }

         foreach (INSProfile profile in profiles)
         {
            string name;
            profile.GetName(out name);
            if (name == profileName)
            {
               profile.GetId(ref profileId);
               profile.CanBeDeleted(ref canbeDeleted);
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Deletion waits for the confirmation popup; only its OK button calls
      /// ProfileDeleteButton.DeleteProfile.
      /// </summary>
      private void DeleteButton_DeleteRequested(object sender, ProfileDeleteButton.DeleteRequestEventArgs e)
      {
         ShowPopupWin(DeleteProfileConfirmationControl);
      }

      private void DeleteProfileConfirmationButton_OK_Click(object sender, RoutedEventArgs e)
      {
         ProfileDeleteButton.DeleteProfile();
         DeleteProfileConfirmationControl.Visibility = Visibility.Hidden;
      }

      private void DeleteProfileConfirmationButton_Cancel_Click(object sender, RoutedEventArgs e)
      {
         DeleteProfileConfirmationControl.Visibility = Visibility.Hidden;
      }
      #endregion

      #region Audio format combo boxes
      /// <summary>
      /// A new channel layout can change which depths and rates exist, so the depth list is rebuilt
      /// for the current rate, then the rate list for the new depth. The format is then applied and
      /// the 3D controls switch between virtual surround and upmix. Rebuilding a list raises that
      /// combo's own SelectionChanged, and null selections in between make those nested calls
      /// return early.
      /// </summary>
      private void PlaybackConfigurationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if (_bMuteAudioFormatComboBoxes)
            return;

         UpdateBitDepthsComboBoxItemsSource();
         UpdateSampleRateComboBoxItemsSource();
         SetAudioFormat();
         Update3DNSControls();
      }

      /// <summary>
      /// A rate change can change the available depths, so only the depth list is rebuilt before
      /// the format is applied.
      /// </summary>
      private void SampleRateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if (_bMuteAudioFormatComboBoxes)
            return;

         UpdateBitDepthsComboBoxItemsSource();
         SetAudioFormat();
      }

      private void BitDepthsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if (_bMuteAudioFormatComboBoxes)
            return;

         SetAudioFormat();
      }
      #endregion

      /// <summary>
      /// The menu item's DataContext is the AudioDevice of the list entry the menu was opened on;
      /// that device becomes default for its own data flow.
      /// </summary>
      private void MenuItemAsDefaultDevice_Click(object sender, RoutedEventArgs e)
      {
         Control control = (Control)sender;
         AudioDevice audioDevice = (AudioDevice)control.DataContext;

         var audioDeviceMgrCOM = new AudioDeviceManagerCOMClass();
         audioDeviceMgrCOM.SetAsDefaultDevice(audioDevice.DataFlow, audioDevice.ID);
      }

      /// <summary>
      /// Impedance is applied through the AudioDevice property; the medium and high handlers differ
      /// only in the level.
      /// </summary>
      private void MenuItemOutputLowImpedance_Click(object sender, RoutedEventArgs e)
      {
         Control control = (Control)sender;
         AudioDevice audioDevice = (AudioDevice)control.DataContext;

         audioDevice.Impedance = EAudioDeviceImpedance.kImpedanceLow;
      }

      private void MenuItemOutputMediumImpedance_Click(object sender, RoutedEventArgs e)
      {
         Control control = (Control)sender;
         AudioDevice audioDevice = (AudioDevice)control.DataContext;
         audioDevice.Impedance = EAudioDeviceImpedance.kImpedanceMedium;
      }

      private void MenuItemOutputHighImpedance_Click(object sender, RoutedEventArgs e)
      {
         Control control = (Control)sender;
         AudioDevice audioDevice = (AudioDevice)control.DataContext;
         audioDevice.Impedance = EAudioDeviceImpedance.kImpedanceHigh;
      }

      /// <summary>
      /// Opens the chooser whose buttons call SelectInputDevice.
      /// </summary>
      private void MenuItemInputSelectDevice_Click(object sender, RoutedEventArgs e)
      {
         // Open the MicLineInPopUp
         ShowPopupWin(MicLineInPopUpMainBorder);
      }

      private void MenuItemSpeakerHeadphoneSelectDevice_Click(object sender, RoutedEventArgs e)
      {
         // Open the SpeakerHeadphonePopUp
         ShowPopupWin(SpeakerHeadphonePopUpMainBorder);
      }

      /// <summary>
      /// Lists every channel count the enumerator accepts with no rate or depth limit and selects
      /// the one equal to the mixer format's channels. Example: a 6-channel mixer with [2, 6]
      /// supported shows Stereo and 5.1 with 5.1 selected; with no match the selection stays null.
      /// </summary>
      private void UpdatePlaybackConfigurationComboBox(AudioDevice device)
      {
         ChannelConfig currentConfig = null;

         List<int> channelsSupported = (_audioFormatEnumerator != null) ? _audioFormatEnumerator.GetChannelConfigs(null, null) : new List<int>();

         List<ChannelConfig> configs = new List<ChannelConfig>();
         ChannelConfig config;
         foreach (int value in channelsSupported)
         {
            config = new ChannelConfig(value);
            configs.Add(config);
            if (device.MixerFormat.Channels == config.ChannelCount)
            {
               currentConfig = config;
            }
         }

         PlaybackConfigurationComboBox.ItemsSource = configs;
         PlaybackConfigurationComboBox.SelectedItem = currentConfig;
      }

      /// <summary>
      /// Rates are limited to the current channel count with any depth; the current mixer rate is
      /// selected if it is offered.
      /// </summary>
      private void UpdateSampleRateComboBox(AudioDevice device)
      {
         SampleRate currentSampleRate = null;
         List<int> sampleRates = (_audioFormatEnumerator != null) ? _audioFormatEnumerator.GetSampleRates(device.MixerFormat.Channels, null) : new List<int>();

         List<SampleRate> allSampleRates = new List<SampleRate>();
         SampleRate sampleRate;
         foreach (int value in sampleRates)
         {
            sampleRate = new SampleRate(value);
            allSampleRates.Add(sampleRate);
            if (device.MixerFormat.SampleRate == sampleRate.Rate)
            {
               currentSampleRate = sampleRate;
            }
         }

         SampleRateComboBox.ItemsSource = allSampleRates;
         SampleRateComboBox.SelectedItem = currentSampleRate;
      }

      /// <summary>
      /// A 32-bit container with 24 valid bits, or a plain 32-bit format, counts as 24 bits for
      /// selection, matching the 16 and 24 candidates given to the enumerator. An extensible format
      /// with 32 valid bits stays 32 and is selected only if the enumerator lists 32.
      /// </summary>
      private void UpdateBitDepthsComboBox(AudioDevice device)
      {
         BitDepth currentBitDepth = null;
         int bitsPerSample = device.MixerFormat.BitsPerSample;

         WaveFormatExtensible format = device.MixerFormat as WaveFormatExtensible;
         if (format != null)
         {
            if (format.BitsPerSample == 32 && format.ValidBitsPerSample == 24)
            {
               bitsPerSample = 24;
            }
         }
         else
         {
            if (bitsPerSample == 32)
            {
               bitsPerSample = 24;
            }
         }

         List<int> bitRates = (_audioFormatEnumerator != null) ? _audioFormatEnumerator.GetBitRates(device.MixerFormat.Channels, device.MixerFormat.SampleRate) : new List<int>();

         List<BitDepth> allBitRates = new List<BitDepth>();
         BitDepth bitRate;
         foreach (int value in bitRates)
         {
            bitRate = new BitDepth(value);
            allBitRates.Add(bitRate);
            if (bitsPerSample == bitRate.Depth)
            {
               currentBitDepth = bitRate;
            }
         }

         BitDepthsComboBox.ItemsSource = allBitRates;
         BitDepthsComboBox.SelectedItem = currentBitDepth;
      }

      /// <summary>
      /// Rebuilds rates for the selected layout and depth, keeping the previous rate while still
      /// offered (value equality), else selecting the first; with nothing offered the selection
      /// stays empty. Returns unchanged if layout or depth is unselected.
      /// </summary>
      private void UpdateSampleRateComboBoxItemsSource()
      {
         SampleRate oldSampleRate = (SampleRate)SampleRateComboBox.SelectedItem;
         ChannelConfig config = (ChannelConfig)PlaybackConfigurationComboBox.SelectedItem;
         if (config == null)
            return;

         BitDepth bitDepth = (BitDepth)BitDepthsComboBox.SelectedItem;
         if (bitDepth == null)
            return;

         List<int> sampleRates = (_audioFormatEnumerator != null) ? _audioFormatEnumerator.GetSampleRates(config.ChannelCount, bitDepth.Depth) : new List<int>();

         List<SampleRate> allSampleRates = new List<SampleRate>();
         SampleRate currentSampleRate = null;
         SampleRate sampleRate;
         foreach (int value in sampleRates)
         {
            sampleRate = new SampleRate(value);
            allSampleRates.Add(sampleRate);
            if (sampleRate.Equals(oldSampleRate))
            {
               currentSampleRate = sampleRate;
            }
         }

         SampleRateComboBox.ItemsSource = allSampleRates;
         if (currentSampleRate != null)
         {
            SampleRateComboBox.SelectedItem = currentSampleRate;
         }
         else if (allSampleRates.Count > 0)
         {
            SampleRateComboBox.SelectedIndex = 0;
         }
         else
         {
            System.Console.WriteLine("No available sample rate !!!");
         }
      }

      /// <summary>
      /// Same pattern for depths under the selected layout and rate; both must be selected.
      /// </summary>
      private void UpdateBitDepthsComboBoxItemsSource()
      {
         BitDepth oldBitDepth = (BitDepth)BitDepthsComboBox.SelectedItem;
         ChannelConfig config = (ChannelConfig)PlaybackConfigurationComboBox.SelectedItem;
         SampleRate sampleRate = (SampleRate)SampleRateComboBox.SelectedItem;

         if (config == null || sampleRate == null)
            return;

         List<int> bitRates = (_audioFormatEnumerator != null) ? _audioFormatEnumerator.GetBitRates(config.ChannelCount, sampleRate.Rate) : new List<int>();

         List<BitDepth> allBitRates = new List<BitDepth>();
         BitDepth currentBitDepth = null;
         BitDepth bitDepth;
         foreach (int value in bitRates)
         {
            bitDepth = new BitDepth(value);
            allBitRates.Add(bitDepth);
            if (bitDepth.Equals(oldBitDepth))
            {
               currentBitDepth = bitDepth;
            }
         }

         BitDepthsComboBox.ItemsSource = allBitRates;
         if (currentBitDepth != null)
         {
            BitDepthsComboBox.SelectedItem = currentBitDepth;
         }
         else if (allBitRates.Count > 0)
         {
            BitDepthsComboBox.SelectedIndex = 0;
         }
         else
         {
            System.Console.WriteLine("No available bit rate !!!");
         }
      }

      /// <summary>
      /// Applies the selection only when all three combos and a render device are selected and the
      /// enumerator returns a supported format. The format is sent only if rate, channels, bits or,
      /// for an extensible current format, valid bits differ from the mixer format; if the COM call
      /// throws, the controls are reloaded so they show the format still in effect.
      /// </summary>
      private void SetAudioFormat()
      {
         ChannelConfig config = (ChannelConfig)PlaybackConfigurationComboBox.SelectedItem;
         SampleRate sampleRate = (SampleRate)SampleRateComboBox.SelectedItem;
         BitDepth bitDepth = (BitDepth)BitDepthsComboBox.SelectedItem;

         if (config == null || sampleRate == null || bitDepth == null)
            return;

         AudioDevice renderDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;
         if (renderDevice == null)
            return;

         WaveFormatExtensible format = (_audioFormatEnumerator != null) ? _audioFormatEnumerator.GetSupportedFormat(config.ChannelCount, sampleRate.Rate, bitDepth.Depth) : null;

         if (format == null)
         {
            System.Console.WriteLine("Error: null audio format for channels '{0}' sample rate '{1}' bit rate '{2}'", config.ChannelCount, sampleRate.Rate, bitDepth.Depth);
            return;
         }

         AudioDeviceManagerLib.WAVEFORMATEXTENSIBLE nSetFormat = AudioDeviceFormatEnumerator.ConvertWaveFormatExtensible(format);
         WaveFormat curFormat = renderDevice.MixerFormat;
         WaveFormatExtensible curFormatExtensible = curFormat as WaveFormatExtensible;

         bool bIsDifferentSampleRate = (curFormat.SampleRate != nSetFormat.nSamplesPerSec);
         bool bIsDifferentChannles = (curFormat.Channels != nSetFormat.nChannels);
         bool bIsDifferentBitsPerSample = (curFormat.BitsPerSample != nSetFormat.wBitsPerSample);
         // A non-extensible current format has no valid-bits field, so that comparison counts as
         // unchanged.
         bool bIsDifferentValidBitsPerSample = (curFormatExtensible != null) ? curFormatExtensible.ValidBitsPerSample != nSetFormat.wValidBitsPerSample : false;
         if (bIsDifferentSampleRate ||
             bIsDifferentChannles ||
             bIsDifferentBitsPerSample ||
             bIsDifferentValidBitsPerSample)
         {
            var audioDeviceMgrCOM = new AudioDeviceManagerCOMClass();
            try
            {
               audioDeviceMgrCOM.SetAudioFormat(renderDevice.ID, ref nSetFormat);
            }
            catch
            {
               System.Console.WriteLine("Cannot set the audio format " + nSetFormat);
               UpdateAudioDeviceData(DataFlow.Render);
            }

         }
      }

      /// <summary>
      /// Stereo shows the virtual surround grid with either the virtual speaker control or the real
      /// one masked to front left and right, depending on VirtualSurroundOnRadioButton; 4, 6 and 8
      /// channels show the upmix grid with the matching speaker mask; any other count throws. No
      /// selection changes nothing.
      /// </summary>
      private void Update3DNSControls()
      {
         // Update 3dns effect controls
         AudioDevice renderDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;
         if (renderDevice != null)
         {
            if (renderDevice.MixerFormat.Channels == 2)
            {
               VirtualSurroundControlGrid.Visibility = Visibility.Visible;
               UpmixControlGrid.Visibility = Visibility.Hidden;
               if (VirtualSurroundOnRadioButton.State == true)
               {
                  NahimicSettings3DSpeakersVirtual.Visibility = Visibility.Visible;
                  NahimicSettings3DSpeakersReal.Visibility = Visibility.Hidden;
               }
               else
               {
                  NahimicSettings3DSpeakersVirtual.Visibility = Visibility.Hidden;
                  NahimicSettings3DSpeakersReal.Visibility = Visibility.Visible;
                  NahimicSettings3DSpeakersReal.NSAudioMask = EAudioMask.kChFrontLeft | EAudioMask.kChFrontRight;
               }
            }
            else
            {
               VirtualSurroundControlGrid.Visibility = Visibility.Hidden;
               UpmixControlGrid.Visibility = Visibility.Visible;
               NahimicSettings3DSpeakersVirtual.Visibility = Visibility.Hidden;
               NahimicSettings3DSpeakersReal.Visibility = Visibility.Visible;
               switch (renderDevice.MixerFormat.Channels)
               {
                  case 4:
                     NahimicSettings3DSpeakersReal.NSAudioMask = EAudioMask._4_0_Speaker;
                     break;
                  case 6:
                     NahimicSettings3DSpeakersReal.NSAudioMask = EAudioMask._5_1_Speaker;
                     break;
                  case 8:
                     NahimicSettings3DSpeakersReal.NSAudioMask = EAudioMask._7_1_Speaker;
                     break;
                  default:
                     throw new Exception("Unkwoned Audio Format");
               }
            }
         }
      }

      /// <summary>
      /// The mixer is refreshed only while its popup is open, and only for an active device;
      /// ButtonConfigPlaybackVolume_Click binds it when opening.
      /// </summary>
      private void UpdateChannelMixer()
      {
         if (ChannelMixerControl.Visibility != Visibility.Visible)
         {
            return;
         }

         AudioDevice renderDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;
         if (renderDevice != null)
         {
            if (renderDevice.State == DeviceState.Active)
            {
               ChannelMixerControl.SetAudioDevice(renderDevice);
            }
         }
      }

      /// <summary>
      /// Toggling virtual surround swaps the virtual and real speaker controls.
      /// </summary>
      private void VirtualSurroundRadioButtons_State_Change(object sender, EventArgs e)
      {
         Update3DNSControls();
      }

      /// <summary>
      /// Check if speaker/headphone device supports virtual surround effect
      /// </summary>
      private bool IsSpkHpVirtualSurroundSupported()
      {
         // Becomes true as soon as one speaker or headphone device is active with a 2-channel
         // mixer format; otherwise false, including for an empty set.
         bool bHasSupportedDevice = false;

         foreach (AudioDevice device in RenderDevices.ToList())
         {
            if (device.Type == EAudioDeviceType.Speakers ||
                device.Type == EAudioDeviceType.Headphones)
            {
               bHasSupportedDevice = (device.State == DeviceState.Active) && (device.MixerFormat.Channels == 2);
               if (bHasSupportedDevice)
                  break;
            }
         }

         return bHasSupportedDevice;
      }

      #region StrixRaidMode Functionalities

      /// <summary>
      /// The combo box and checkbox are loaded under _bUpdateUI so their handlers do not send the
      /// loaded values back; the plugin is shown only if the library initializes.
      /// </summary>
      private void InitializeStrixRaidMode()
      {
         if (StrixRaidModeLib.InitializeStrixRaidMode(this))
         {
            _bUpdateUI = true;
            StrixRaidModeLib.InitializeStrixRaidModeComboBox(StrixRaidModeComboBox, IsSpkHpVirtualSurroundSupported());
            bool bCanSetCustom;
            bool bIsCustomMode;
            StrixRaidModeLib.GetStrixRaidModeStatus(out bCanSetCustom, out bIsCustomMode);
            StrixRaidModeCheckBox.IsChecked = bIsCustomMode;
            _bUpdateUI = false;

            StrixRaidModePlugin.Visibility = System.Windows.Visibility.Visible;
         }
         else
         {
            StrixRaidModePlugin.Visibility = System.Windows.Visibility.Hidden;
         }
      }

      private void UninitializeStrixRaidMode()
      {
         StrixRaidModeLib.UninitializeStrixRaidMode();
      }

      /// <summary>
      /// Only updates while the plugin is visible, that is, after a successful
      /// InitializeStrixRaidMode.
      /// </summary>
      public void UpdateStrixRaidModeTitle()
      {
         if (StrixRaidModePlugin.Visibility == System.Windows.Visibility.Visible)
         {
            StrixRaidModeLib.UpdateRaidModeSurroundTitle(IsSpkHpVirtualSurroundSupported());
         }
      }

      /// <summary>
      /// User selections pass the selected item to the library; loads during initialization are
      /// skipped.
      /// </summary>
      private void StrixRaidModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if (_bUpdateUI == false)
         {
            StrixRaidModeLib.SelectStrixRaidModeComboBoxItem(StrixRaidModeComboBox.SelectedItem);
         }
      }

      /// <summary>
      /// Custom-mode writes are skipped while _bUpdateUI is raised.
      /// </summary>
      private void StrixRaidModeCheckBox_Checked(object sender, RoutedEventArgs e)
      {
         if (_bUpdateUI == false)
         {
            StrixRaidModeLib.SetStrixRaidModeCustomMode(true);
         }
      }

      private void StrixRaidModeCheckBox_Unchecked(object sender, RoutedEventArgs e)
      {
         if (_bUpdateUI == false)
         {
            StrixRaidModeLib.SetStrixRaidModeCustomMode(false);
         }
      }

      #endregion

      #region Custom Device Functionalities

      /// <summary>
      /// All eight channel meters share one list holding the meter of the default multimedia render
      /// endpoint; a COMException from the lookup leaves the meters as they were.
      /// </summary>
      public void UpdateGlobalVUMeters()
      {
         try
         {
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
            if (enumerator != null)
            {
               MMDevice device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
               if (device != null)
               {
                  List<AudioMeterInformation> lmeterInfo = new List<AudioMeterInformation>() { device.AudioMeterInformation };
                  if (lmeterInfo != null)
                  {
                     GlobalVUMeterFL.AudioMeterInformations = lmeterInfo;
                     GlobalVUMeterFR.AudioMeterInformations = lmeterInfo;
                     GlobalVUMeterFC.AudioMeterInformations = lmeterInfo;
                     GlobalVUMeterSW.AudioMeterInformations = lmeterInfo;
                     GlobalVUMeterRL.AudioMeterInformations = lmeterInfo;
                     GlobalVUMeterRR.AudioMeterInformations = lmeterInfo;
                     GlobalVUMeterSL.AudioMeterInformations = lmeterInfo;
                     GlobalVUMeterSR.AudioMeterInformations = lmeterInfo;
                     lmeterInfo = null;
                  }
                  device = null;
               }
               enumerator = null;
            }
         }
         catch (COMException) { }
      }
      #endregion

      #region Phoebus Feature
      /// <summary>
      /// Both Checked and Unchecked arrive here; the capture refresh re-evaluates MicGrid with the
      /// new lock.
      /// </summary>
      private void OnROGControlOnOffChecked(object sender, EventArgs e)
      {
         if (ROGControlOnOff != null)
            _bTempDisableCaptureEffect = ROGControlOnOff.State;

         UpdateAudioDeviceData(DataFlow.Capture);
      }
      #endregion

      #region Phebus's Sonic Radar Plugin
      /// <summary>
      /// Static, so the state and the timer are shared by every instance and read from the timer's
      /// thread-pool callback.
      /// </summary>
      static bool s_bSonicRadarOnOffValue = false;
      /// <summary>
      /// Created with only a callback, so it has an infinite due time and fires only when Change
      /// schedules it.
      /// </summary>
      static System.Threading.Timer s_SonicRadarOnOffTimer = new System.Threading.Timer(SonicRadarOnOffTimerCB);

      private void InitializeSonicRadar()
      {
         /// Show the sonic radar plugin
         SonicRadarPlugin.Visibility = System.Windows.Visibility.Visible;
         s_bSonicRadarOnOffValue = SonicRadarOnOff.State;
      }

      /// <summary>
      /// Runs on a thread-pool thread and starts the service executable with a start or stop
      /// command, according to the flag at the moment it fires.
      /// </summary>
      static void SonicRadarOnOffTimerCB(Object state)
      {
         Process process = new Process();
         process.StartInfo.FileName = "nhBriveriaStrixsvc32.exe";
         if (s_bSonicRadarOnOffValue)
            process.StartInfo.Arguments = "/Start SM::Radar ApplicationDetection SonicMapperProfile";
         else
            process.StartInfo.Arguments = "/Stop SM::Radar ApplicationDetection SonicMapperProfile";
         process.Start();
         process.Dispose();
      }

      /// <summary>
      /// Muted settings changes are ignored; otherwise the callback is scheduled 350 ms later, and
      /// toggling again within that window reschedules it, so only the last state is sent. Example:
      /// on at 0 ms, off at 200 ms sends one stop at 550 ms.
      /// </summary>
      private void SonicRadarOnOff_Checked(object sender, EventArgs e)
      {
         if (SonicRadarOnOff.SettingsHandler.IsMuted)
            return;

         s_bSonicRadarOnOffValue = true;
         s_SonicRadarOnOffTimer.Change(350, Timeout.Infinite);
      }

      private void SonicRadarOnOff_Unchecked(object sender, EventArgs e)
      {
         if (SonicRadarOnOff.SettingsHandler.IsMuted)
            return;

         s_bSonicRadarOnOffValue = false;
         s_SonicRadarOnOffTimer.Change(350, Timeout.Infinite);
      }

      /// <summary>
      /// A pending toggle fires at once (due time 0) before the launcher opens the radar module;
      /// the callback runs on another thread, so the two processes start in no fixed order.
      /// </summary>
      private void SonicRadarButton_Click(object sender, RoutedEventArgs e)
      {
         s_SonicRadarOnOffTimer.Change(0, Timeout.Infinite);

         Process process = new Process();
         process.StartInfo.FileName = "nhBriveriaStrixUILauncher.exe";

         process.StartInfo.Arguments = "/open_module SonicRadar.exe";

         process.Start();
         process.Dispose();
      }
      #endregion

      #region Dolby Home Theater
      /// <summary>
      /// The plugin is visible only when the library initializes; the checkbox and effect controls
      /// are synced once here.
      /// </summary>
      private void InitializeDolbyHomeTheater()
      {
         if (DolbyHomeTheaterLib.InitializeDolbyHomeTheater(this))
         {
            UpdateDolbyHomeTheater();
            DolbyPlugin.Visibility = System.Windows.Visibility.Visible;
         }
         else
         {
            DolbyPlugin.Visibility = System.Windows.Visibility.Hidden;
         }
      }

      /// <summary>
      /// Check if Dolby is running and set some UI elements
      /// </summary>
      public void UpdateDolbyHomeTheater()
      {
         // Nothing changes when GetDolbyState fails. _bUpdateUI is not raised, so a change to
         // IsChecked here fires the checkbox handlers, which pass that same state to
         // SetDolbyState.
         bool bIsActive = false;
         if (DolbyHomeTheaterLib.GetDolbyState(out bIsActive) == true)
         {
            DolbyCheckBox.IsChecked = bIsActive;

            EnableRenderEffectControls(!bIsActive);
         }
      }

      /// <summary>
      /// While the effect is active, profiles and the enhancement and tuning grids are disabled and
      /// masked, and DolbyButton is enabled only then; re-enabling also hides an open DolbyMsgBox.
      /// </summary>
      private void EnableRenderEffectControls(bool bEnabled)
      {
         DolbyButton.IsEnabled = !bEnabled;
         ProfileStackPanel.IsEnabled = bEnabled;

         AudioEnhancementGrid.IsEnabled = bEnabled;
         AudioEnhancementGridMask.Visibility = bEnabled ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

         TuningGrid.IsEnabled = bEnabled;
         TuningGridMask.Visibility = bEnabled ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

         if (bEnabled && DolbyMsgBox.Visibility == System.Windows.Visibility.Visible)
         {
            DolbyMsgBox.Visibility = System.Windows.Visibility.Hidden;
         }
      }

      private void DolbyButton_Click(object sender, RoutedEventArgs e)
      {
         DolbyHomeTheaterLib.OpenDolbyHomeTheaterUI();
      }

      private void DolbyCheckBox_Unchecked(object sender, RoutedEventArgs e)
      {
         if (_bUpdateUI == false)
         {
            DolbyHomeTheaterLib.SetDolbyState(false);
         }
      }

      private void DolbyCheckBox_Checked(object sender, RoutedEventArgs e)
      {
         if (_bUpdateUI == false)
         {
            DolbyHomeTheaterLib.SetDolbyState(true);
         }
      }

      /// <summary>
      /// A click on a mask explains why the covered controls are disabled;
      /// EnableRenderEffectControls hides the message again.
      /// </summary>
      private void DolbyMask_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         DolbyMsgBox.Visibility = Visibility.Visible;
      }


      #endregion

      #region ROG Control
      /// <summary>
      /// The configuration dialog opens through ShowPopupWin, replacing any other popup.
      /// </summary>
      private void ROGControlButton_Click(object sender, RoutedEventArgs e)
      {
         ShowPopupWin(ROGControlConfigDlg);
      }
      #endregion
   }
}
