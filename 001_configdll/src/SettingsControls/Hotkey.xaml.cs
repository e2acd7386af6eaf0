/*
 * A WPF user control that shows and edits one keyboard shortcut stored on a shared ApplicationInfo
 * object, with HotKeyAction choosing which of seven ShortKey properties it handles. On load it
 * binds its key text box to that property through ShortKeyConverter. A mouse press on the box
 * starts a worker thread that calls SonicMapperDisplay.CaptureShortcut and hands the result back
 * to the UI thread through the Dispatcher. Before a captured or reset key is stored,
 * CheckDuplicateKey clears the first other slot already holding that value. ApplicationInfo must
 * be set before any capture, reset or cancel, since each of them reads it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;

namespace PellaRen
{
    public partial class Hotkey : UserControl
    {
        /// <summary>
        /// Title and Description are shown through bindings made in UserControl_Loaded, with this
        /// control as the binding source.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title",
            typeof(string),
            typeof(Hotkey));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(Hotkey));

        /// <summary>
        /// Registered under the name "Value", matching the CLR property Value below rather than the
        /// field name.
        /// </summary>
        public static readonly DependencyProperty HotkeyProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(Hotkey));

        /// <summary>
        /// The change callback runs on every change, including changes made by bindings that call
        /// SetValue directly and skip the CLR setter, so _appInfo stays in step either way.
        /// </summary>
        public static readonly DependencyProperty ApplicationInfoProperty = DependencyProperty.Register("ApplicationInfo",
            typeof(ApplicationInfo),
            typeof(Hotkey),
            new UIPropertyMetadata(ApplicationInfoPropertyChanged));

        /// <summary>
        /// Selects which ShortKey property on ApplicationInfo this control reads, writes and
        /// resets; a value outside the seven handled cases throws in UserControl_Loaded and in the
        /// reset handler.
        /// </summary>
        public static readonly DependencyProperty HotKeyActionProperty =
            DependencyProperty.Register("HotKeyAction", typeof(ESMHotKeyAction), typeof(Hotkey));

        /// <summary>
        /// True from the moment a capture starts until its last dispatched step runs; CaptureKey
        /// returns at once while it is set.
        /// </summary>
        public static readonly DependencyProperty IsCapturingProperty =
            DependencyProperty.Register("IsCapturing", typeof(bool), typeof(Hotkey));

        /// <summary>
        /// The default "Capturing..." is put into the key text box while the capture is pending.
        /// </summary>
        public static readonly DependencyProperty CapturingTextProperty = DependencyProperty.Register("CapturingText",
            typeof(string), typeof(Hotkey),
            new UIPropertyMetadata("Capturing..."));

        public ESMHotKeyAction HotKeyAction
        {
            get { return (ESMHotKeyAction)GetValue(HotKeyActionProperty); }
            set { SetValue(HotKeyActionProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string Value
        {
            get { return (string)GetValue(HotkeyProperty); }
            set { SetValue(HotkeyProperty, value); }
        }

        public string CapturingText
        {
            get { return (string)GetValue(CapturingTextProperty); }
            set { SetValue(CapturingTextProperty, value); }
        }

        public bool IsCapturing
        {
            get { return (bool)GetValue(IsCapturingProperty); }
            set { SetValue(IsCapturingProperty, value); }
        }

        public ApplicationInfo ApplicationInfo
        {
            get { return (ApplicationInfo)GetValue(ApplicationInfoProperty); }
            set
            {
                // The value is also kept in _appInfo so the rest of the class reads a plain field;
                // ApplicationInfoPropertyChanged sets the same field.
                _appInfo = value;
                SetValue(ApplicationInfoProperty, value);
            }
        }

        public int[] Keys = new int[4];
        ApplicationInfo _appInfo = null;
        /// <summary>
        /// Holds the binding created in UserControl_Loaded, so a capture can restore it after
        /// removing it to show CapturingText.
        /// </summary>
        Binding _shortcutBinding = null;

        public Hotkey()
        {
            this.InitializeComponent();
        }

        void TextBoxKey_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            CaptureKey();
        }

        private void CaptureKey()
        {
            // Guards against a second capture starting while one is pending.
            if (this.IsCapturing)
            {
                return;
            }

            // Cancels any capture already pending for this client before a new one starts.
            CancelShortKeyCapture();

            // Dependency properties can only be read on the dispatcher's thread, so the action and
            // context are copied here and the worker uses only these copies.
            int hotKeyValue = (int)this.HotKeyAction;
            ESMHotKeyAction action = this.HotKeyAction;
            ApplicationInfo context = this._appInfo;
            // Set before the thread starts, so a second click arriving in between returns at the
            // guard above.
            this.IsCapturing = true;
            Thread captureThread = new Thread(new ThreadStart(delegate()
            {
                int ctrl, _key;
                // Waits 200 ms before showing the placeholder and calling CaptureShortcut.
                Thread.Sleep(200);
                // BeginInvoke queues this step without waiting. The binding is removed first so
                // the placeholder is plain local text; it is put back from _shortcutBinding after
                // the capture.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                            new Action(() =>
                                                       {
                                                           this.IsCapturing = true;
                                                           BindingOperations.ClearBinding(this.PART_KeyTextBox, TextBox.TextProperty);
                                                           this.PART_KeyTextBox.Text = this.CapturingText;
                                                       }));


                // Runs on the worker thread, not the UI thread; _key receives the captured key,
                // and 0 leaves every setting unchanged below.
                SonicMapperDisplay.CaptureShortcut(context.PtrGfxClient, hotKeyValue, out ctrl, out _key);

                // Invoke waits until the UI thread has stored the key, so the step that rebinds
                // and notifies is queued only afterwards. The earlier BeginInvoke has the same
                // priority and was queued first, so it runs before this step.
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        if (_key != 0)
                        {
                            // Example: if ShortKeyNextSize holds 65 and 65 is captured for
                            // ToggleDisplay, NextSize becomes 0 and then ToggleDisplay becomes 65.
                            // If the action's own slot is the first match, it is cleared and at
                            // once set again.
                            CheckDuplicateKey((uint)_key);

                            switch (action)
                            {
                                case ESMHotKeyAction.kShAc_ToggleDisplay:
                                    context.ShortKeyToggleDisplay = (uint)_key;
                                    break;
                                case ESMHotKeyAction.kShAc_NextPosPreset:
                                    context.ShortKeyNextPosition = (uint)_key;
                                    break;
                                case ESMHotKeyAction.kshAc_NextSizePreset:
                                    context.ShortKeyNextSize = (uint)_key;
                                    break;

                                case ESMHotKeyAction.kShAc_NextEnhancer:
                                    context.ShortKeyNextEnhancer = (uint)_key;
                                    break;
                                case ESMHotKeyAction.kShAc_ToggleAudioEnhancer:
                                    context.ShortKeyToggleAudioEnhancer = (uint)_key;
                                    break;
                                case ESMHotKeyAction.kShAc_OpacityInc:
                                    context.ShortKeyOpacityIncrease = (uint)_key;
                                    break;
                                case ESMHotKeyAction.kShAc_OpacityDec:
                                    context.ShortKeyOpacityDecrease = (uint)_key;
                                    break;
                                default:
                                    throw new Exception("Unmanaged ShortKey !");
                            }
                        }
                    }));

                // Restores the saved binding and raises PropertyChanged for the edited property so
                // the text box shows the converted key. This step also runs when _key was 0, which
                // brings the old value back in place of the placeholder.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                            new Action(() =>
                                                       {
                                                           this.PART_KeyTextBox.SetBinding(TextBox.TextProperty, _shortcutBinding);

                                                           switch (action)
                                                           {
                                                               case ESMHotKeyAction.kShAc_ToggleDisplay:
                                                                   context.OnPropertyChanged("ShortKeyToggleDisplay");
                                                                   break;
                                                               case ESMHotKeyAction.kShAc_NextPosPreset:
                                                                   context.OnPropertyChanged("ShortKeyNextPosition");
                                                                   break;
                                                               case ESMHotKeyAction.kshAc_NextSizePreset:
                                                                   context.OnPropertyChanged("ShortKeyNextSize");
                                                                   break;

                                                               case ESMHotKeyAction.kShAc_NextEnhancer:
                                                                   context.OnPropertyChanged("ShortKeyNextEnhancer");
                                                                   break;
                                                               case ESMHotKeyAction.kShAc_ToggleAudioEnhancer:
                                                                   context.OnPropertyChanged("ShortKeyToggleAudioEnhancer");
                                                                   break;
                                                               case ESMHotKeyAction.kShAc_OpacityInc:
                                                                   context.OnPropertyChanged("ShortKeyOpacityIncrease");
                                                                   break;
                                                               case ESMHotKeyAction.kShAc_OpacityDec:
                                                                   context.OnPropertyChanged("ShortKeyOpacityDecrease");
                                                                   break;
                                                               default:
                                                                   break;
                                                           }
                                                           // Cleared only in this last queued step, so a new
                                                           // capture can start only after the text box is
                                                           // rebound.
                                                           this.IsCapturing = false;
                                                       }));
            }));
            captureThread.Start();
        }

        /// <summary>
        /// Asks SonicMapperDisplay to abandon a pending capture for this ApplicationInfo's client;
        /// it reads _appInfo, so ApplicationInfo must be set first.
        /// </summary>
        public void CancelShortKeyCapture()
        {
            SonicMapperDisplay.CaptureShortcutCancel(this._appInfo.PtrGfxClient);
        }

        /// <summary>
        /// Each PART_ field is replaced only when the template holds a child with that name and
        /// type; otherwise the existing reference stays.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (this.GetTemplateChild("PART_TitleLabel") is Label label)
            {
                this.PART_TitleLabel = label;
            }
            if (this.GetTemplateChild("PART_DescriptionLabel") is TextBlock textblock)
            {
                this.PART_DescriptionLabel = textblock;
            }
            if (this.GetTemplateChild("PART_KeyTextBox") is TextBox textbox)
            {
                this.PART_KeyTextBox = textbox;
            }
            if (this.GetTemplateChild("PART_ResetButton") is Button button)
            {
                this.PART_ResetButton = button;
            }
        }

        /// <summary>
        /// Title and Description bind to this control. The shortcut binding has no Source, so it
        /// resolves against the text box's inherited DataContext, which HotkeysSettingsControl sets
        /// to the same ApplicationInfo.
        /// </summary>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var binding = new Binding("Title") { Source = this };
            this.PART_TitleLabel.SetBinding(ContentControl.ContentProperty, binding);

            binding = new Binding("Description") { Source = this };
            this.PART_DescriptionLabel.SetBinding(TextBlock.TextProperty, binding);

            // One converter instance serves whichever case is chosen.
            ShortKeyConverter sc = new ShortKeyConverter();
            switch (this.HotKeyAction)
            {
                case ESMHotKeyAction.kShAc_ToggleDisplay:
                    this._shortcutBinding = new Binding("ShortKeyToggleDisplay");
                    this._shortcutBinding.Converter = sc;
                    PART_KeyTextBox.SetBinding(TextBox.TextProperty, this._shortcutBinding);
                    break;
                case ESMHotKeyAction.kShAc_NextPosPreset:
                    this._shortcutBinding = new Binding("ShortKeyNextPosition") { Converter = sc };
                    PART_KeyTextBox.SetBinding(TextBox.TextProperty, this._shortcutBinding);
                    break;
                case ESMHotKeyAction.kshAc_NextSizePreset:
                    this._shortcutBinding = new Binding("ShortKeyNextSize");
                    this._shortcutBinding.Converter = sc;
                    PART_KeyTextBox.SetBinding(TextBox.TextProperty, this._shortcutBinding);
                    break;

                case ESMHotKeyAction.kShAc_NextEnhancer:
                    this._shortcutBinding = new Binding("ShortKeyNextEnhancer");
                    this._shortcutBinding.Converter = sc;
                    PART_KeyTextBox.SetBinding(TextBox.TextProperty, this._shortcutBinding);
                    break;
                case ESMHotKeyAction.kShAc_ToggleAudioEnhancer:
                    this._shortcutBinding = new Binding("ShortKeyToggleAudioEnhancer");
                    this._shortcutBinding.Converter = sc;
                    PART_KeyTextBox.SetBinding(TextBox.TextProperty, this._shortcutBinding);
                    break;
                case ESMHotKeyAction.kShAc_OpacityInc:
                    this._shortcutBinding = new Binding("ShortKeyOpacityIncrease");
                    this._shortcutBinding.Converter = sc;
                    PART_KeyTextBox.SetBinding(TextBox.TextProperty, this._shortcutBinding);
                    break;
                case ESMHotKeyAction.kShAc_OpacityDec:
                    this._shortcutBinding = new Binding("ShortKeyOpacityDecrease");
                    this._shortcutBinding.Converter = sc;
                    PART_KeyTextBox.SetBinding(TextBox.TextProperty, this._shortcutBinding);
                    break;
                default:
                    throw new Exception("Unmanaged ShortKey !");
            }

            // Attached here and removed in UserControl_Unloaded, so each load and unload pair
            // leaves one subscription per handler.
            this.PART_KeyTextBox.PreviewMouseDown += TextBoxKey_PreviewMouseDown;
            this.PART_KeyTextBox.LostFocus += PART_KeyTextBox_LostFocus;
            this.PART_ResetButton.Click += PART_ResetButton_Click;
        }

        /// <summary>
        /// Checks the slots in a fixed order, zeroes the first one equal to keyToSet and stops, so
        /// at most one slot is cleared. A keyToSet of 0 matches only a slot that is already 0, so
        /// nothing changes.
        /// </summary>
        void CheckDuplicateKey(uint keyToSet)
        {
            if (keyToSet == this._appInfo.ShortKeyToggleDisplay)
            {
                this._appInfo.ShortKeyToggleDisplay = 0;
                return;
            }
            if (keyToSet == this._appInfo.ShortKeyNextEnhancer)
            {
                this._appInfo.ShortKeyNextEnhancer = 0;
                return;
            }
            if (keyToSet == this._appInfo.ShortKeyToggleAudioEnhancer)
            {
                this._appInfo.ShortKeyToggleAudioEnhancer = 0;
                return;
            }
            if (keyToSet == this._appInfo.ShortKeyOpacityIncrease)
            {
                this._appInfo.ShortKeyOpacityIncrease = 0;
                return;
            }
            if (keyToSet == this._appInfo.ShortKeyOpacityDecrease)
            {
                this._appInfo.ShortKeyOpacityDecrease = 0;
                return;
            }
            if (keyToSet == this._appInfo.ShortKeyNextPosition)
            {
                this._appInfo.ShortKeyNextPosition = 0;
                return;
            }
            if (keyToSet == this._appInfo.ShortKeyNextSize)
            {
                this._appInfo.ShortKeyNextSize = 0;
                return;
            }
        }

        /// <summary>
        /// Builds a fresh ApplicationInfo from ZaldeNix.NahimicSettingsControl.s_NahimicSettings
        /// and takes the default for this control's action from it. Any other slot holding that
        /// default is cleared before the default is written into _appInfo. Example: if the
        /// OpacityInc default equals the current NextEnhancer key, NextEnhancer becomes 0.
        /// </summary>
        void PART_ResetButton_Click(object sender, RoutedEventArgs e)
        {
            ApplicationInfo defaultAppInfo = new ApplicationInfo(ZaldeNix.NahimicSettingsControl.s_NahimicSettings);
            switch (this.HotKeyAction)
            {
                case ESMHotKeyAction.kShAc_ToggleDisplay:
                    CheckDuplicateKey(defaultAppInfo.ShortKeyToggleDisplay);
                    this._appInfo.ShortKeyToggleDisplay = defaultAppInfo.ShortKeyToggleDisplay;
                    break;
                case ESMHotKeyAction.kShAc_NextPosPreset:
                    CheckDuplicateKey(defaultAppInfo.ShortKeyNextPosition);
                    this._appInfo.ShortKeyNextPosition = defaultAppInfo.ShortKeyNextPosition;
                    break;
                case ESMHotKeyAction.kshAc_NextSizePreset:
                    CheckDuplicateKey(defaultAppInfo.ShortKeyNextSize);
                    this._appInfo.ShortKeyNextSize = defaultAppInfo.ShortKeyNextSize;
                    break;

                case ESMHotKeyAction.kShAc_NextEnhancer:
                    CheckDuplicateKey(defaultAppInfo.ShortKeyNextEnhancer);
                    this._appInfo.ShortKeyNextEnhancer = defaultAppInfo.ShortKeyNextEnhancer;
                    break;
                case ESMHotKeyAction.kShAc_ToggleAudioEnhancer:
                    CheckDuplicateKey(defaultAppInfo.ShortKeyToggleAudioEnhancer);
                    this._appInfo.ShortKeyToggleAudioEnhancer = defaultAppInfo.ShortKeyToggleAudioEnhancer;
                    break;
                case ESMHotKeyAction.kShAc_OpacityInc:
                    CheckDuplicateKey(defaultAppInfo.ShortKeyOpacityIncrease);
                    this._appInfo.ShortKeyOpacityIncrease = defaultAppInfo.ShortKeyOpacityIncrease;
                    break;
                case ESMHotKeyAction.kShAc_OpacityDec:
                    CheckDuplicateKey(defaultAppInfo.ShortKeyOpacityDecrease);
                    this._appInfo.ShortKeyOpacityDecrease = defaultAppInfo.ShortKeyOpacityDecrease;
                    break;
                default:
                    throw new Exception("Unmanaged ShortKey !");
            }
        }

        /// <summary>
        /// Moving focus away from the key box abandons a pending capture.
        /// </summary>
        void PART_KeyTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            CancelShortKeyCapture();
        }

        /// <summary>
        /// Removes the three handlers attached in UserControl_Loaded.
        /// </summary>
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.PART_KeyTextBox.PreviewMouseDown -= TextBoxKey_PreviewMouseDown;
            this.PART_KeyTextBox.LostFocus -= PART_KeyTextBox_LostFocus;
            this.PART_ResetButton.Click -= PART_ResetButton_Click;
        }

        /// <summary>
        /// Also turns the control off while ApplicationInfo is null, so no click or reset can reach
        /// code that reads _appInfo.
        /// </summary>
        static void ApplicationInfoPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var hotkey = (Hotkey)d;
            hotkey._appInfo = (ApplicationInfo)e.NewValue;
            hotkey.IsEnabled = e.NewValue != null;
        }
    }

}
