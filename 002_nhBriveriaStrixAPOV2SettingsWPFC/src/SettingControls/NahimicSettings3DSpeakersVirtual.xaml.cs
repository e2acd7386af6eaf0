/*
 * Shows seven speaker buttons around a circle on a canvas and keeps each button's position in step
 * with a speaker-angle setting that SettingsHandler holds in degrees. Loaded builds the default
 * speaker list, links each speaker to its button, reads the stored angles and places the buttons
 * while IsMuted blocks writes back. Notify redraws one speaker, also muted, when its setting
 * changes from outside. Dragging runs through PreviewMouseDown, PreviewMouseMove and
 * PreviewMouseUp: a held press makes the button movable after a delay, and each move turns the
 * mouse position into a clamped angle that UpdateSpeakerAngle both writes back and draws, with
 * optional Symmetry moving the partner speaker. A quick click plays the speaker's test sound
 * instead.
 */
namespace ZaldeNix
{
    using NahimicSettingsControlLib;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Threading;
    using NahimicSettingsControlExpertLib;

    /// <summary>
    /// Interaction logic for NahimicSettings3DSpeakersVirtual.xaml
    /// </summary>
    [TemplatePart(Name = "PART_NS3DCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_NSSpeakerRR", Type = typeof(NahimicSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerFC", Type = typeof(NahimicSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerSR", Type = typeof(NahimicSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerFR", Type = typeof(NahimicSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerFL", Type = typeof(NahimicSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerRL", Type = typeof(NahimicSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerSL", Type = typeof(NahimicSettingsSpeakerButton))]
    public partial class NahimicSettings3DSpeakersVirtual : SettingsUserControl
    {
        /// <summary>
        /// When true, dragging a left or right speaker also gives its opposite partner the negated
        /// angle, and dragging the centre speaker reapplies the same angle to it. Only
        /// NSSpeaker_MouseMove reads it.
        /// </summary>
        public bool Symmetry = false;

        /// <summary>
        /// Centre of PART_NS3DCanvas in canvas coordinates, set in Loaded after the canvas is
        /// resized. UpdateSpeakerAngle places buttons around it and ComputeMouseAngle measures the
        /// mouse against it, so both rely on Loaded having run first.
        /// </summary>
        private System.Windows.Point canvasCenter;

        /// <summary>
        /// Set by OnApplyTemplate, so Loaded forces ApplyTemplate only when the template has not
        /// run yet.
        /// </summary>
        private bool IsTemplateApplied;

        // To avoid multiple clicks
        static int tickCount = 0;
        #region Constructor
        /// <summary>
        /// Declares through NSettingList the seven speaker-angle setting ids, one per on-screen
        /// button. No LFE angle is listed, and the default speaker list built in Loaded has no
        /// subwoofer either.
        /// </summary>
        public NahimicSettings3DSpeakersVirtual()
		{
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            IsTemplateApplied = false;
            this.NSettingList = new NahimicSettingEntryList()
			{
                new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_FL),
				new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_FR),
				new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_FC),
				new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_RL),
				new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_RR),
				new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_SL),
				new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_SR),
            };
        }
        #endregion

        #region NSSpeakers Dependency Property
        public static readonly DependencyProperty NSSpeakersProperty =
            DependencyProperty.Register("NSSpeakers",
                                        typeof(NSSpeakerList),
                                        typeof(NahimicSettings3DSpeakersVirtual));

        /// <summary>
        /// Speakers shown by the control. If nothing was assigned, Loaded fills it with seven
        /// defaults. Notify, Unloaded and the lookup helpers iterate it without a null check, so
        /// they rely on it being set.
        /// </summary>
        public NSSpeakerList NSSpeakers
        {
            get { return (NSSpeakerList)GetValue(NSSpeakersProperty); }
            set { SetValue(NSSpeakersProperty, value); }
        }
        #endregion

        #region Radius Dependency Property
        public static readonly DependencyProperty NSSpeakersRadiusProperty =
            DependencyProperty.Register("NSSpeakersRadius",
                                        typeof(double),
                                        typeof(NahimicSettings3DSpeakersVirtual));

        /// <summary>
        /// Radius of the circle the buttons sit on. Without a set value it reads as 0.0, which
        /// gives a 10 by 10 canvas with every button placed at its centre.
        /// </summary>
        public double NSSpeakersRadius
        {
            get { return (double)GetValue(NSSpeakersRadiusProperty); }
            set { SetValue(NSSpeakersRadiusProperty, value); }
        }
        #endregion

        #region Draggable Dependency Property
        public static readonly DependencyProperty NSSpeakersDraggableProperty =
            DependencyProperty.Register("NSSpeakersDraggable",
                                        typeof(bool),
                                        typeof(NahimicSettings3DSpeakersVirtual));

        /// <summary>
        /// Gates the delayed drag start in NSSpeaker_MouseDown. While it is false, the unset
        /// default, a press never makes a button movable, though clicks still play sound.
        /// </summary>
        public bool NSSpeakersDraggable
        {
            get { return (bool)GetValue(NSSpeakersDraggableProperty); }
            set { SetValue(NSSpeakersDraggableProperty, value); }
        }
        #endregion

        #region MMDeviceID Dependency Property
        public static readonly DependencyProperty MMdeviceIDProperty =
            DependencyProperty.Register("MMdeviceID",
                                        typeof(string),
                                        typeof(NahimicSettings3DSpeakersVirtual));

        public string MMDeviceID
        {
            get
            {
                return (string)GetValue(MMdeviceIDProperty);
            }
            set
            {
                SetValue(MMdeviceIDProperty, value);
                // Only assignments made through this wrapper reach UpdateSpeakersMMdevice. A
                // SetValue made elsewhere, such as by a binding, stores the id without pushing it
                // to existing speakers.
                UpdateSpeakersMMdevice();

            }
        }
        #endregion

        #region Control Lifecycle
        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsTemplateApplied == false)
                {
                    ApplyTemplate();
                }

                // Resize the  canvas
                PART_NS3DCanvas.Height = NSSpeakersRadius * 2.0 + 10.0;
                PART_NS3DCanvas.Width = NSSpeakersRadius * 2.0 + 10.0;
                // The canvas is the circle's diameter plus a 10-unit margin. With NSSpeakersRadius
                // 100 it becomes 210 by 210 with canvasCenter at (105, 105), leaving 5 units
                // between the circle and each edge.
                this.canvasCenter = new System.Windows.Point(PART_NS3DCanvas.Width / 2, PART_NS3DCanvas.Height / 2);

                // The seven defaults are built only when no list was supplied. The subwoofer id is
                // not among them, although getButtonFromSpeaker accepts it.
                if (NSSpeakers == null)
                {
                    NSSpeakers = new NSSpeakerList();

                    NSSpeaker Speaker;

                    Speaker = new NSSpeaker();
                    Speaker.SpeakerId = ESpeakerId.k_FrontLeft71;
                    NSSpeakers.Add(Speaker);

                    Speaker = new NSSpeaker();
                    Speaker.SpeakerId = ESpeakerId.k_FrontRight71;
                    NSSpeakers.Add(Speaker);

                    Speaker = new NSSpeaker();
                    Speaker.SpeakerId = ESpeakerId.k_Center71;
                    NSSpeakers.Add(Speaker);

                    Speaker = new NSSpeaker();
                    Speaker.SpeakerId = ESpeakerId.k_RearLeft71;
                    NSSpeakers.Add(Speaker);

                    Speaker = new NSSpeaker();
                    Speaker.SpeakerId = ESpeakerId.k_RearRight71;
                    NSSpeakers.Add(Speaker);

                    Speaker = new NSSpeaker();
                    Speaker.SpeakerId = ESpeakerId.k_SideLeft71;
                    NSSpeakers.Add(Speaker);

                    Speaker = new NSSpeaker();
                    Speaker.SpeakerId = ESpeakerId.k_SideRight71;
                    NSSpeakers.Add(Speaker);

                }

                // IsMuted stays true while all speakers are placed, so UpdateSpeakerAngle only
                // redraws and does not write back the angles it has just read.
                SettingsHandler.IsMuted = true;

                foreach (NSSpeaker s in NSSpeakers)
                {
                    NahimicSettingsSpeakerButton speaker = getButtonFromSpeaker(s);

                    // Links speaker and button both ways: getSpeakerFromButton searches by
                    // NSSpeakerButton, and the mouse-move and symmetry code reach the speaker
                    // through button.Speaker.
                    s.NSSpeakerButton = speaker;
                    speaker.Speaker = s;

                    // The same four handlers are removed in Unloaded, so each Loaded/Unloaded pair
                    // leaves one subscription per button.
                    speaker.Click += new RoutedEventHandler(NSSpeaker_Click);
                    speaker.PreviewMouseDown += new MouseButtonEventHandler(NSSpeaker_MouseDown);
                    speaker.PreviewMouseUp += new MouseButtonEventHandler(NSSpeaker_MouseUp);
                    speaker.PreviewMouseMove += new MouseEventHandler(NSSpeaker_MouseMove);
                    speaker.ToolTip = s.NSSpkTooltip;
                    s.MMDeviceId = MMDeviceID;
                    s.NSAudioFile = NahimicSettings3DSpeakersReal.TestSoundFile;

                    // default angle
                    float angle = 0;
                    // Scans the whole setting list. If several entries match, the last one wins.
                    // If none match, the angle stays 0 and the button is drawn at the top of the
                    // circle.
                    foreach (INSSetting NSSetting in SettingsHandler.NSSettingList)
                    {
                        ENahimicSetting eNSSetting = default(ENahimicSetting);
                        NSSetting.GetSetting(ref eNSSetting);
                        if (eNSSetting == s.NSAudioChannelSetting)
                        {
                            NSSetting.GetFloatSetting(out angle);
                        }
                    }
                    // Settings hold degrees and NSRadAngle holds radians, so 30 degrees becomes
                    // about 0.5236.
                    s.NSRadAngle = ((double)angle) * Math.PI / 180.0;
                    UpdateSpeakerAngle(s);


                    speaker.Visibility = System.Windows.Visibility.Visible;
                }

                SettingsHandler.IsMuted = false;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // Clears the mute so that a COM failure while reading settings does not leave
                // later writes blocked.
                SettingsHandler.IsMuted = false;
            }
        }

        // Update property speakers with MMDeviceID
        private void UpdateSpeakersMMdevice()
        {
            // Before Loaded the speakers don't exist yet: Loaded hands them the id
            if (NSSpeakers == null)
                return;
            foreach (NSSpeaker s in NSSpeakers)
            {
                s.MMDeviceId = MMDeviceID;
            }
        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            foreach (NSSpeaker s in NSSpeakers)
            {

                NahimicSettingsSpeakerButton speaker = getButtonFromSpeaker(s);

                // Removing with a fresh delegate instance works because delegates compare equal by
                // target and method.
                speaker.Click -= new RoutedEventHandler(NSSpeaker_Click);
                speaker.PreviewMouseDown -= new MouseButtonEventHandler(NSSpeaker_MouseDown);
                speaker.PreviewMouseUp -= new MouseButtonEventHandler(NSSpeaker_MouseUp);
                speaker.PreviewMouseMove -= new MouseEventHandler(NSSpeaker_MouseMove);

            }
        }
        #endregion

        #region Notify
        /// <summary>
        /// Finds the speaker driven by eSetting, rereads that setting's angle and redraws the
        /// speaker. Settings for other channels pass through the loop with no effect.
        /// </summary>
        public override void Notify(ENahimicSetting eSetting)
        {
            // Find if it is a relevant notification
            foreach (NSSpeaker s in NSSpeakers)
            {
                if (eSetting == s.NSAudioChannelSetting)
                {
                    // default angle
                    float angle = 0;
                    foreach (INSSetting NSSetting in SettingsHandler.NSSettingList)
                    {
                        ENahimicSetting eNSSetting = default(ENahimicSetting);
                        NSSetting.GetSetting(ref eNSSetting);
                        if (eNSSetting == eSetting)
                        {
                            NSSetting.GetFloatSetting(out angle);
                        }
                    }

                    double angleRad = ((double)angle) * Math.PI / 180.0;

                    // Only update angle if changed
                    if (s.NSRadAngle == angleRad)
                    {
                        // If NSRadAngle was last set from this same setting, the same float
                        // converts to the same double, so the exact comparison skips the redraw.
                        break;
                    }


                    s.NSRadAngle = angleRad;

                    // Muted so the redraw does not send the value it has just received back
                    // through SetFloatSetting.
                    SettingsHandler.IsMuted = true;
                    UpdateSpeakerAngle(s);
                    SettingsHandler.IsMuted = false;
                    break;
                }
            }
        }
        #endregion

        #region Private Event Props
        /// <summary>
        /// A press marks the button as dragging at once but makes it movable only after 120 ms on a
        /// worker thread. If NSSpeaker_MouseUp or NSSpeaker_Click clears IsDragging first, the
        /// press stays a click and no loop audio starts.
        /// </summary>
        private void NSSpeaker_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (NSSpeakersDraggable)
            {
                NahimicSettingsSpeakerButton speakerButton = (NahimicSettingsSpeakerButton)sender;
                NSSpeaker speaker = getSpeakerFromButton(speakerButton);

                // Set before the mouse can be released
                speakerButton.IsDragging = true;
                Thread DelaySpatialResearch = new Thread(new ThreadStart(delegate
                {
                    if (this != null)
                    {

                        System.Threading.Thread.Sleep(120);

                        // Invoke with Send priority runs the check on the UI thread, which owns
                        // the button and the cursor.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (Action)delegate
                        {
                            if (speakerButton.IsDragging == true)
                            {
                                speakerButton.IsMovable = true;

                                // Hides the cursor during the drag. NSSpeaker_MouseUp and
                                // NSSpeaker_Click set it back to the arrow.
                                System.Windows.Input.Mouse.OverrideCursor = Cursors.None;

                                speaker.StartLoopAudio();
                            }
                        });
                    }
                }));
                DelaySpatialResearch.Start();
            }

            // To avoid multiple clicks
            tickCount = Environment.TickCount;
        }

        /// <summary>
        /// Ends any drag, whether or not it had become movable, restores the arrow cursor and stops
        /// the loop audio that the delayed drag start began.
        /// </summary>
        private void NSSpeaker_MouseUp(object sender, MouseButtonEventArgs e)
        {
            NahimicSettingsSpeakerButton speakerButton = (NahimicSettingsSpeakerButton)sender;
            NSSpeaker speaker = getSpeakerFromButton(speakerButton);

            speakerButton.IsDragging = false;
            speakerButton.IsMovable = false;

            System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;

            speaker.StopLoopAudio();

        }

        private void NSSpeaker_Click(object sender, RoutedEventArgs e)
        {
            // Marked handled so the routed Click does not bubble on to ancestors.
            e.Handled = true;

            // To avoid multiple clicks
            int current = Environment.TickCount;
            // The sound plays only when the click arrives within 400 ms of the last press recorded
            // by NSSpeaker_MouseDown. A press at tick 10000 and a click at 10300 plays, while a
            // click at 10500 returns early. tickCount is static, so presses on any instance count.
            if (current - tickCount > 400)
            {
                // Multiple clicks only impact on first hear of a effect. Skip it.
                return;
            }

            NahimicSettingsSpeakerButton speakerButton = (NahimicSettingsSpeakerButton)sender;
            NSSpeaker speaker = getSpeakerFromButton(speakerButton);

            speakerButton.IsDragging = false;
            speakerButton.IsMovable = false;

            System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;

            speaker.Play();
        }
        #endregion


        #region Speaker management
        /// <summary>
        /// Update the angle of the virtual speakers
        /// </summary>
        /// <param name="speaker">The speaker whose angle (in radian) is applied</param>
        private void UpdateSpeakerAngle(NSSpeaker speaker)
        {
            double radAngle = speaker.NSRadAngle;
            // Find if it is a relevant notification
            foreach (INSSetting NSSetting in SettingsHandler.NSSettingList)
            {
                ENahimicSetting eSetting = default(ENahimicSetting);
                NSSetting.GetSetting(ref eSetting);
                if (eSetting == speaker.NSAudioChannelSetting)
                {
                    float angle = (float)(radAngle * 180.0 / Math.PI);

                    // Writes the angle back in degrees to each matching setting unless muted. COM
                    // failures from SetFloatSetting are swallowed so that the button is still
                    // repositioned below.
                    try
                    {
                        if (!SettingsHandler.IsMuted)
                        {
                            // Do not save the angle during a mute
                            // Else setting angle back to zero
                            NSSetting.SetFloatSetting(angle);
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                    }
                }
            }

            // Ajust the position of the UI speaker
            NahimicSettingsSpeakerButton Speakerbutton = speaker.NSSpeakerButton;

            // Maps setting angles to screen angles. Negating makes positive angles turn
            // counter-clockwise on the y-down canvas, and subtracting pi/2 puts 0 at the top.
            // Setting 0 gives the point (cx, cy - R), 30 degrees gives about (cx - 0.5R, cy -
            // 0.87R), and 90 degrees gives (cx - R, cy).
            radAngle = -radAngle;
            radAngle -= (Math.PI / 2);
            // Rotate the speakers
            double speakerAngleDeg = radAngle * 180.0 / Math.PI + 180.0;

            double speakerAngle = speakerAngleDeg * Math.PI / 180.0;

            // The button turns by the screen angle plus 180 degrees, which is 90 for a speaker at
            // the top and 60 for one at 30 degrees. The factor |cos|+|sin| scales the button's
            // size to its rotated footprint: 1 at 90 degrees, about 1.41 at 45. This matches the
            // rotated bounding box exactly when Width equals Height. Half of each size is
            // subtracted below so the button's centre sits on the circle.
            double speakerMaskHeight = Math.Abs(Math.Cos(speakerAngle)) + Math.Abs(Math.Sin(speakerAngle));
            double rotWidth = Speakerbutton.Width * speakerMaskHeight;
            double rotHeight = Speakerbutton.Height * speakerMaskHeight;

            // A LayoutTransform is used so the canvas lays out the rotated size.
            Speakerbutton.LayoutTransform = new RotateTransform(speakerAngleDeg, 0, 0);


            // Compute the new position inside the circle
            // Left and top coordinates must be relative to the top left canvas corner
            Point position = new Point(canvasCenter.X + NSSpeakersRadius * Math.Cos(radAngle),
                                       canvasCenter.Y + NSSpeakersRadius * Math.Sin(radAngle));

            Canvas.SetLeft(Speakerbutton, position.X - rotWidth / 2);
            Canvas.SetTop(Speakerbutton, position.Y - rotHeight / 2);
            // Canvas gives Left precedence over Right and Top over Bottom, so these two calls do
            // not move the button.
            Canvas.SetRight(Speakerbutton, 0);
            Canvas.SetBottom(Speakerbutton, 0);

            // The label shows the setting angle in whole degrees, not the screen angle, so 29.6
            // degrees displays as 30.
            Speakerbutton.Content = (int)Math.Round(speaker.NSRadAngle * 180.0 / Math.PI);

        }

        /// <summary>
        /// Plays every speaker bound to the given channel setting. With the default list that is at
        /// most one.
        /// </summary>
        private void PlaySpeakerDemoSound(ENahimicSetting eAudioChannelSetting)
        {
            foreach (NSSpeaker s in NSSpeakers)
            {
                if (s.NSAudioChannelSetting == eAudioChannelSetting)
                {
                    s.Play();
                }
            }
        }

        /// <summary>
        /// Maps a speaker id to its named button. The subwoofer shares the centre button, and any
        /// other unlisted id throws.
        /// </summary>
        private NahimicSettingsSpeakerButton getButtonFromSpeaker(NSSpeaker speaker)
        {
            NahimicSettingsSpeakerButton speakerButton = null;
 
            // Does speaker enumration relationship with buttons.
            switch (speaker.SpeakerId)
            {
                case ESpeakerId.k_FrontLeft71:
                    speakerButton = this.PART_NSSpeakerFL71;
                    break;
                case ESpeakerId.k_FrontRight71:
                    speakerButton = this.PART_NSSpeakerFR71;
                    break;
                case ESpeakerId.k_Center71:
                    speakerButton = this.PART_NSSpeakerFC71;
                    break;
                case ESpeakerId.k_SubWoofer71:
                    speakerButton = this.PART_NSSpeakerFC71;
                    break;
                case ESpeakerId.k_RearLeft71:
                    speakerButton = this.PART_NSSpeakerRL71;
                    break;
                case ESpeakerId.k_RearRight71:
                    speakerButton = this.PART_NSSpeakerRR71;
                    break;
                case ESpeakerId.k_SideLeft71:
                    speakerButton = this.PART_NSSpeakerSL71;
                    break;
                case ESpeakerId.k_SideRight71:
                    speakerButton = this.PART_NSSpeakerSR71;
                    break;
                default:
                    throw new Exception("Unknowed Speaker");
            }
            return speakerButton;
        }

        /// <summary>
        /// Searches NSSpeakers by reference and returns null when the button belongs to no speaker
        /// in the list.
        /// </summary>
        private NSSpeaker getSpeakerFromButton(NahimicSettingsSpeakerButton speakerButton)
        {
            foreach (NSSpeaker s in NSSpeakers)
            {
                if (s.NSSpeakerButton == speakerButton)
                {
                    return s;
                }
            }
            return null;
        }
        #endregion

        #region Mouse Mouvement Management
        /// <summary>
        /// Acts only once the delayed drag start has set IsMovable. The stored angle is ignored,
        /// and only the setting's limits are used to clamp the mouse angle before it is drawn and
        /// written back with IsMuted off.
        /// </summary>
        private void NSSpeaker_MouseMove(object sender, MouseEventArgs e)
        {
            NahimicSettingsSpeakerButton button = (NahimicSettingsSpeakerButton)sender;

            if (button.IsMovable)
            {
                // If no setting matches the speaker, both limits stay 0 and every move clamps the
                // angle to 0.
                float angleMin = 0;
                float angleMax = 0;
                float angle = 0;
                foreach (INSSetting NSSetting in SettingsHandler.NSSettingList)
                {
                    ENahimicSetting eNSSetting = default(ENahimicSetting);
                    NSSetting.GetSetting(ref eNSSetting);
                    if (eNSSetting == button.Speaker.NSAudioChannelSetting)
                    {
                        NSSetting.GetFloatTraits(out angle, out angleMin, out angleMax);
                    }
                }

                double mouseAngle = ComputeMouseAngle();

                // Clamp angle if needed (the limits are in degrees)
                mouseAngle = Math.Min(mouseAngle, (double)angleMax * Math.PI / 180.0);
                // With limits of -180 and 180 nothing is clipped. With limits of 0 and 90, a mouse
                // at -45 degrees pins the speaker at 0.
                mouseAngle = Math.Max(mouseAngle, (double)angleMin * Math.PI / 180.0);

                button.Speaker.NSRadAngle = mouseAngle;

                UpdateSpeakerAngle(button.Speaker);

                // For symmetric mode
                if (Symmetry == true)
                {
                    // Matched by the button's Name. Each left/right case gives the partner the
                    // negated angle, so FL at 30 degrees puts FR at -30, and a button with any
                    // other name throws.
                    switch (button.Name)
                    {
                        case "PART_NSSpeakerFL71":
                            PART_NSSpeakerFR71.Speaker.NSRadAngle = -mouseAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerFR71.Speaker);
                            break;

                        case "PART_NSSpeakerFR71":
                            PART_NSSpeakerFL71.Speaker.NSRadAngle = -mouseAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerFL71.Speaker);
                            break;

                        case "PART_NSSpeakerFC71":
                            PART_NSSpeakerFC71.Speaker.NSRadAngle = mouseAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerFC71.Speaker);
                            break;

                        case "PART_NSSpeakerRL71":
                            PART_NSSpeakerRR71.Speaker.NSRadAngle = -mouseAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerRR71.Speaker);
                            break;

                        case "PART_NSSpeakerRR71":
                            PART_NSSpeakerRL71.Speaker.NSRadAngle = -mouseAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerRL71.Speaker);
                            break;

                        case "PART_NSSpeakerSL71":
                            PART_NSSpeakerSR71.Speaker.NSRadAngle = -mouseAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerSR71.Speaker);
                            break;

                        case "PART_NSSpeakerSR71":
                            PART_NSSpeakerSL71.Speaker.NSRadAngle = -mouseAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerSL71.Speaker);
                            break;

                        default:
                            throw new Exception("Unknowed Speaker");
                    }
                }

            }
        }

        /// <summary>
        /// Retrieve the angle of the mouse (relative to the circle center)
        /// </summary>
        private double ComputeMouseAngle()
        {
            System.Windows.Point MousePosition = System.Windows.Input.Mouse.GetPosition(PART_NS3DCanvas);
            // Atan2 takes x first, so the angle is measured from the downward y axis. Adding pi
            // makes it measure from straight up, and the wrap keeps it in (-pi, pi]. A mouse
            // straight above gives 0, left gives pi/2, right gives -pi/2 and straight below gives
            // pi, the same convention UpdateSpeakerAngle draws with.
            double angle = Math.Atan2(MousePosition.X - canvasCenter.X, MousePosition.Y - canvasCenter.Y);
            angle += Math.PI;

            if (angle > Math.PI)
            {
                angle -= 2 * Math.PI;
            }

            if (angle < -Math.PI)
            {
                angle += 2 * Math.PI;
            }

            return angle;
        }
        #endregion

        #region template
        /// <summary>
        /// Records that the template ran and swaps in any canvas or speaker button the template
        /// supplies under the expected name. A child that is missing or of the wrong type leaves
        /// the field's current value in place.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            IsTemplateApplied = true;
            Canvas nS3DCanvas;
            nS3DCanvas =
                this.GetTemplateChild("PART_NS3DCanvas") as Canvas;
            if (nS3DCanvas != null)
            {
                PART_NS3DCanvas = nS3DCanvas;
            }
            NahimicSettingsSpeakerButton nSSpeakerButton;
            nSSpeakerButton =
                this.GetTemplateChild("PART_NSSpeakerFL71") as NahimicSettingsSpeakerButton;
            if (nSSpeakerButton != null)
            {
                PART_NSSpeakerFL71 = nSSpeakerButton;
            }
            nSSpeakerButton =
                this.GetTemplateChild("PART_NSSpeakerFR71") as NahimicSettingsSpeakerButton;
            if (nSSpeakerButton != null)
            {
                PART_NSSpeakerFR71 = nSSpeakerButton;
            }
            nSSpeakerButton =
                this.GetTemplateChild("PART_NSSpeakerFC71") as NahimicSettingsSpeakerButton;
            if (nSSpeakerButton != null)
            {
                PART_NSSpeakerFC71 = nSSpeakerButton;
            }
            nSSpeakerButton =
                this.GetTemplateChild("PART_NSSpeakerRL71") as NahimicSettingsSpeakerButton;
            if (nSSpeakerButton != null)
            {
                PART_NSSpeakerRL71 = nSSpeakerButton;
            }
            nSSpeakerButton =
                this.GetTemplateChild("PART_NSSpeakerRR71") as NahimicSettingsSpeakerButton;
            if (nSSpeakerButton != null)
            {
                PART_NSSpeakerRR71 = nSSpeakerButton;
            }
            nSSpeakerButton =
                this.GetTemplateChild("PART_NSSpeakerSL71") as NahimicSettingsSpeakerButton;
            if (nSSpeakerButton != null)
            {
                PART_NSSpeakerSL71 = nSSpeakerButton;
            }
            nSSpeakerButton =
                this.GetTemplateChild("PART_NSSpeakerSR71") as NahimicSettingsSpeakerButton;
            if (nSSpeakerButton != null)
            {
                PART_NSSpeakerSR71 = nSSpeakerButton;
            }

        }
        #endregion
    }
}
