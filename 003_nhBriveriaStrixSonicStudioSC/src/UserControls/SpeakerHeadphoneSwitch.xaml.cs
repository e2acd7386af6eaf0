/*
 * Two radio buttons choose between speaker and headphone output. Each button's template carries a
 * default-device icon and a menu item that makes the device the system default. SetAudioDevice
 * binds IsDefaultDevice one-way to the device's IsDefault, and the change callback forwards the
 * value to the IsDefaultDevice setter, which calls UpdateIsDefaultDevice to redraw both buttons.
 * Template parts are looked up in UserControl_Loaded, and any redraw before then is skipped.
 * Checking either button redraws and raises SpeakerTypeChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using AudioDeviceManager;

namespace UISonicStudioSC
{
    /// <summary>
    /// SpeakerHeadphoneSwitch.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SpeakerHeadphoneSwitch : UserControl
    {
        #region private variables
        /// <summary>
        /// Template parts found in UserControl_Loaded; they are null until then, and
        /// UpdateIsDefaultDevice does nothing while either icon is null.
        /// </summary>
        private Border SpeakersDefaultDeviceIcon;
        private MenuItem SpeakersDefaultDeviceMenuItem;
        private Border HeadphonesDefaultDeviceIcon;
        private MenuItem HeadphonesDefaultDeviceMenuItem;
        #endregion

        /// <summary>
        /// Raised after either radio button becomes checked; handlers can read IsSpeakerType to
        /// learn the new choice.
        /// </summary>
        public event EventHandler SpeakerTypeChanged;
                
        /// <summary>
        /// Backs the CLR IsDefaultDevice property, and the getter reads this field rather than the
        /// dependency property value.
        /// </summary>
        private bool _IsDefaultDevice = false;

        #region dependency property, property
        /// <summary>
        /// Defaults to false. OnDefaultDeviceChanged runs only when the value actually changes, for
        /// example when the bound IsDefault flips.
        /// </summary>
        public static readonly DependencyProperty IsDefaultDeviceProperty =
            DependencyProperty.Register("IsDefaultDevice", typeof(bool), typeof(SpeakerHeadphoneSwitch),
            new FrameworkPropertyMetadata(
                false,
                new PropertyChangedCallback(OnDefaultDeviceChanged)
            ));

        public bool IsDefaultDevice
        {
            get { return _IsDefaultDevice; }
            set 
            { 
                _IsDefaultDevice = value;
                UpdateIsDefaultDevice(_IsDefaultDevice);
            }
        }

        /// <summary>
        /// The getter returns true only when the speakers button is checked, so an unchecked or
        /// null state reads as headphones. Setting false checks the headphones button rather than
        /// unchecking speakers.
        /// </summary>
        public bool IsSpeakerType
        {
            get { return SpeakersButton.IsChecked == true; }
            set 
            {
                if (value == true)
                {
                    SpeakersButton.IsChecked = true;
                }
                else
                {
                    HeadphonesButton.IsChecked = true;
                }                               
            }
        }
        /// <summary>
        /// ID of the device given to SetAudioDevice, or "" when there is none; the set-as-default
        /// menu click does nothing while it is empty.
        /// </summary>
        private string DeviceIDString = "";
        #endregion

        #region functions

        public SpeakerHeadphoneSwitch()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Template.FindName needs the button templates applied, so the parts are fetched here
        /// rather than in the constructor. The casts throw if a named part has a different type.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeButtons(SpeakersButton, "SpeakersIconBrush", "Button_Speaker");
            SpeakersDefaultDeviceIcon = (Border)SpeakersButton.Template.FindName("DefaultDeviceIcon", SpeakersButton);
            SpeakersDefaultDeviceMenuItem = (MenuItem)SpeakersButton.Template.FindName("MenuItemDefaultDevice", SpeakersButton);
            InitializeButtons(HeadphonesButton, "HeadphonesIconBrush", "Button_Headphone");
            HeadphonesDefaultDeviceIcon = (Border)HeadphonesButton.Template.FindName("DefaultDeviceIcon", HeadphonesButton);
            HeadphonesDefaultDeviceMenuItem = (MenuItem)HeadphonesButton.Template.FindName("MenuItemDefaultDevice", HeadphonesButton);

            // Redraws with the current value, because a binding update that arrived before the
            // parts were found was skipped by the null check.
            UpdateIsDefaultDevice(IsDefaultDevice);
        }

        /// <summary>
        /// Fills the DeviceIcon background and DeviceNameTextBlock text in a button's template from
        /// application resources. A part missing from the template is skipped. A missing resource
        /// gives a null brush or an empty string through Util.
        /// </summary>
        private void InitializeButtons(RadioButton ARadioButton, string AImageResName, string ATitleResName)
        {
            Border ACTemplateElement;
            TextBlock TemplateElement;
            
            ACTemplateElement = (Border)ARadioButton.Template.FindName("DeviceIcon", ARadioButton);
            if (ACTemplateElement != null)
            {
                ACTemplateElement.Background = Util.GetResourceBrush(AImageResName);
            }
            
            TemplateElement = (TextBlock)ARadioButton.Template.FindName("DeviceNameTextBlock", ARadioButton);
            if (TemplateElement != null)
            {
                TemplateElement.Text = Util.GetResourceString(ATitleResName);
            }
        }

        public void SetAudioDevice(AudioDevice AAudiodevice)
        {
            if (AAudiodevice == null)
            {
                // Removing the binding returns the dependency property to its default of false.
                // That change goes through the callback and clears the default marks if they were
                // shown.
                BindingOperations.ClearBinding(this, IsDefaultDeviceProperty);
                DeviceIDString = "";                
            }
            else
            {
                // One-way binding: changes to IsDefault on the device flow into IsDefaultDevice,
                // and nothing flows back to the device.
                Binding lBindingDefaultDevice = new Binding();
                lBindingDefaultDevice.Source = AAudiodevice;
                lBindingDefaultDevice.Path = new PropertyPath("IsDefault");
                lBindingDefaultDevice.Mode = BindingMode.OneWay;
                lBindingDefaultDevice.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                BindingOperations.SetBinding(this, IsDefaultDeviceProperty, lBindingDefaultDevice);
                DeviceIDString = AAudiodevice.ID;
            }
        }

        /// <summary>
        /// Example: with AIsDefaultDevice true and speakers checked, the speakers icon shows with
        /// its menu item ticked, and the headphones marks are cleared. Any true value disables both
        /// menu items, since the device is already the default. With false, both icons are hidden
        /// and only the checked button's menu item is enabled, so the user can make the current
        /// device the default.
        /// </summary>
        public void UpdateIsDefaultDevice(bool AIsDefaultDevice)
        {
            // Until Loaded has found the parts there is nothing to update.
            if ((SpeakersDefaultDeviceIcon == null) || (HeadphonesDefaultDeviceIcon == null))
            {
                return;
            }
            if (AIsDefaultDevice == true)
            {
                if (SpeakersButton.IsChecked == true)
                {
                    SpeakersDefaultDeviceIcon.Visibility = Visibility.Visible;
                    SpeakersDefaultDeviceMenuItem.IsChecked = true;

                    HeadphonesDefaultDeviceIcon.Visibility = Visibility.Hidden;
                    HeadphonesDefaultDeviceMenuItem.IsChecked = false;
                }
                else if (HeadphonesButton.IsChecked == true)
                {
                    SpeakersDefaultDeviceIcon.Visibility = Visibility.Hidden;
                    SpeakersDefaultDeviceMenuItem.IsChecked = false;

                    HeadphonesDefaultDeviceIcon.Visibility = Visibility.Visible;
                    HeadphonesDefaultDeviceMenuItem.IsChecked = true;
                }
                // Also reached when neither button is checked; in that case visibility and ticks
                // keep their earlier state.
                SpeakersDefaultDeviceMenuItem.IsEnabled = false;
                HeadphonesDefaultDeviceMenuItem.IsEnabled = false;
            }
            else
            {
                SpeakersDefaultDeviceIcon.Visibility = Visibility.Hidden;
                HeadphonesDefaultDeviceIcon.Visibility = Visibility.Hidden;
                SpeakersDefaultDeviceMenuItem.IsChecked = false;
                HeadphonesDefaultDeviceMenuItem.IsChecked = false;
                SpeakersDefaultDeviceMenuItem.IsEnabled = SpeakersButton.IsChecked == true;
                HeadphonesDefaultDeviceMenuItem.IsEnabled = HeadphonesButton.IsChecked == true;
            }
        }

        public static void OnDefaultDeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpeakerHeadphoneSwitch control = (SpeakerHeadphoneSwitch)d;
            control.IsDefaultDevice = (bool)e.NewValue;            
        }
        #endregion

        private void MenuItemAsDefaultDevice_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens until SetAudioDevice has supplied a device ID.
            if (DeviceIDString != "")
            {
                // A new COM object is created on each click. The icons are not touched here; they
                // change only when IsDefault on the bound device changes.
                AudioDeviceManagerLib.AudioDeviceManagerCOM lAudioDeviceManagerCOM = new AudioDeviceManagerLib.AudioDeviceManagerCOM();
                // The library's eRender value is cast by number to NAudio's DataFlow, so the
                // device is set as the default for playback.
                lAudioDeviceManagerCOM.SetAsDefaultDevice((NAudio.CoreAudioApi.DataFlow)AudioDeviceManagerLib.EDataFlow.eRender, DeviceIDString);
            }
        }

        /// <summary>
        /// Redraws for the newly checked button, whose icon and menu item now follow
        /// IsDefaultDevice, then notifies listeners.
        /// </summary>
        private void SpeakersButton_Checked(object sender, RoutedEventArgs e)
        {
            UpdateIsDefaultDevice(IsDefaultDevice);
            if (SpeakerTypeChanged != null)
            {
                SpeakerTypeChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Does the same as the speakers handler, for the headphones side.
        /// </summary>
        private void HeadphonesButton_Checked(object sender, RoutedEventArgs e)
        {
            UpdateIsDefaultDevice(IsDefaultDevice);
            if (SpeakerTypeChanged != null)
            {
                SpeakerTypeChanged(this, new EventArgs());
            }
        }
    }
}
