/*
 * Lets a user view and edit one NSSetting of type bool, float, long or string as text, with its
 * minimum, maximum and default shown in text blocks beside the box. On load and on each Notify the
 * stored value is read into PART_NSTextBox. Pressing Return or Set parses the text, clamps numbers
 * to the setting's range, writes the result and raises ValueChanged, while Reset writes the
 * default. After each read, write or keystroke, SetTextBlockColor compares the text with the
 * stored value and sets ValueState to Default, Valid or Invalid. SettingsHandler.IsMuted is held
 * true while the control fills the box itself, and SetValueToNS and ResetValueToNS write nothing
 * while it is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;

// to use the NS interface
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    /// <summary>
    /// Interaction logic for NahimicSettingsTextBox.xaml
    /// </summary>

    [TemplatePart(Name = "PART_NSTextBox", Type = typeof(TextBox))]
    public partial class NahimicSettingsTextBox : SettingsUserControl
    {
        #region Private members

        /// <summary>
        /// Backing delegate for ValueChanged; SetValueToNS and ResetValueToNS invoke it directly
        /// after a pass through their switch, passing on the RoutedEventArgs of the click or key
        /// press.
        /// </summary>
        private EventHandler ValueChangedEventHandler;

        #endregion


        // The status of the setting (default, valid or invalid)

        #region PublicEvents
        public event EventHandler ValueChanged
        {
            // Adds a handler without a lock: it takes a snapshot of the current delegate and
            // builds the combined one, and CompareExchange installs it only if the field still
            // holds the snapshot. If another thread changed the field in the meantime, the loop
            // retries from the value that CompareExchange returned.
            add
            {
                EventHandler preValidateEventHandler = ValueChangedEventHandler;
                EventHandler newPreValidateEventHandler;
                do
                {
                    newPreValidateEventHandler = preValidateEventHandler;
                    System.EventHandler tmp = (System.EventHandler)System.Delegate.Combine(newPreValidateEventHandler, value);
                    preValidateEventHandler = System.Threading.Interlocked.CompareExchange(ref ValueChangedEventHandler, tmp, newPreValidateEventHandler);
                }
                while (preValidateEventHandler != newPreValidateEventHandler);
            }
            // Same compare-and-retry loop, using Delegate.Remove; removing a handler that was
            // never added yields the same delegate, so the exchange succeeds and the loop ends on
            // its first pass.
            remove
            {
                EventHandler preValidateEventHandler = ValueChangedEventHandler;
                EventHandler newPreValidateEventHandler;
                do
                {
                    newPreValidateEventHandler = preValidateEventHandler;
                    System.EventHandler tmp = (System.EventHandler)System.Delegate.Remove(newPreValidateEventHandler, value);
                    preValidateEventHandler = System.Threading.Interlocked.CompareExchange(ref ValueChangedEventHandler, tmp, newPreValidateEventHandler);
                }
                while (preValidateEventHandler != newPreValidateEventHandler);
            }
        }
        #endregion


        #region PublicProperties
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(Double), typeof(NahimicSettingsTextBox));
        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
        /// <summary>
        /// Colour state of the box, written in this class by SetTextBlockColor and the Return-key
        /// handler; StateToColorConverter turns Default, Valid and any other state into LimeGreen,
        /// Green and Red.
        /// </summary>
        public static readonly DependencyProperty ValueStateProperty = DependencyProperty.Register("ValueState", typeof(TextBoxValueState), typeof(NahimicSettingsTextBox));
        public TextBoxValueState ValueState
        {
            get
            {
                return (TextBoxValueState)GetValue(ValueStateProperty);
            }
            set
            {
                SetValue(ValueStateProperty, value);
            }
        }
        #endregion
        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        public NahimicSettingsTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// constructor by user bool
        /// </summary>
        public NahimicSettingsTextBox(bool bExpertMode) : base(bExpertMode)
        {
            InitializeComponent();
        }

        #endregion

        #region UI events Handler

        // Initialise the wpf object with the setting value
        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The box is left unfilled when there is no setting or its type is not one of the four
            // this control handles.
            if (!IsSettingValid)
            {
                return;
            }

            // OnApplyTemplate may have attached them already
            this.PART_SetButton.Click -= new RoutedEventHandler(PART_SetButton_Click);
            this.PART_ResetButton.Click -= new RoutedEventHandler(PART_ResetButton_Click);
            this.PART_NSTextBox.KeyUp -= new KeyEventHandler(PART_NSTextBox_KeyUp);
            this.PART_NSTextBox.TextChanged -= new TextChangedEventHandler(this.NSTextBox_TextChanged);
            // Removing a handler that is not attached does nothing, so the -= lines above followed
            // by these += lines leave one subscription of each, whether or not OnApplyTemplate
            // attached them first.
            this.PART_SetButton.Click += new RoutedEventHandler(PART_SetButton_Click);
            this.PART_ResetButton.Click += new RoutedEventHandler(PART_ResetButton_Click);
            this.PART_NSTextBox.KeyUp += new KeyEventHandler(PART_NSTextBox_KeyUp);
            // Attached before the switch fills the box, so each Text assignment below already
            // recolours through NSTextBox_TextChanged.
            this.PART_NSTextBox.TextChanged += new TextChangedEventHandler(this.NSTextBox_TextChanged);

            //Don't trigger the Setvalue event on Load
            this.SettingsHandler.IsMuted = true;

            ENahimicSettingType valueType = new ENahimicSettingType();

            try
            {
                // GetType fills the enum by ref; each branch then reads the value and traits with
                // the getter that matches that type.
                this.SettingsHandler.NSSetting.GetType(ref valueType);

                switch (valueType)
                {
                    case ENahimicSettingType.NS_ST_BOOL:
                        {
                            bool value;
                            this.SettingsHandler.NSSetting.GetBoolSetting(out value);
                            PART_NSTextBox.Text = value.ToString();

                            bool defValue;
                            this.SettingsHandler.NSSetting.GetBoolTraits(out defValue);
                            // A bool has no range, so the Min and Max blocks are emptied and only
                            // the default is shown.
                            PART_MinTextBlock.Text = "";
                            PART_MaxTextBlock.Text = "";
                            PART_DefTextBlock.Text = "Def: " + defValue.ToString();
                            break;
                        }
                    case ENahimicSettingType.NS_ST_FLOAT:
                        {
                            float value;
                            this.SettingsHandler.NSSetting.GetFloatSetting(out value);
                            // ToString uses the current culture, so 0.5 may show as "0,5";
                            // SetValueToNS parses with that same culture, so the text round-trips.
                            PART_NSTextBox.Text = value.ToString();

                            float minValue, maxValue, defValue;
                            // GetFloatTraits hands back the default first, then the minimum and
                            // maximum.
                            this.SettingsHandler.NSSetting.GetFloatTraits(out defValue, out minValue, out maxValue);
                            PART_MinTextBlock.Text = "Min: " + minValue.ToString();
                            PART_MaxTextBlock.Text = "Max: " + maxValue.ToString();
                            PART_DefTextBlock.Text = "Def: " + defValue.ToString();
                            break;
                        }
                    case ENahimicSettingType.NS_ST_LONG:
                        {
                            // LONG settings are exchanged as 32-bit int values here and in every
                            // other branch.
                            int value;
                            this.SettingsHandler.NSSetting.GetLongSetting(out value);
                            PART_NSTextBox.Text = value.ToString();

                            int minValue, maxValue, defValue;
                            this.SettingsHandler.NSSetting.GetLongTraits(out defValue, out minValue, out maxValue);
                            PART_MinTextBlock.Text = "Min: " + minValue.ToString();
                            PART_MaxTextBlock.Text = "Max: " + maxValue.ToString();
                            PART_DefTextBlock.Text = "Def: " + defValue.ToString();
                            break;
                        }

                    case ENahimicSettingType.NS_ST_STRING:
                        {
                            string value;
                            this.SettingsHandler.NSSetting.GetStringSetting(out value);
                            PART_NSTextBox.Text = value;

                            // Strings have no traits: placeholder texts are set and then hidden,
                            // and the box is widened to 200 units to use the freed space.
                            PART_MinTextBlock.Text = "no Min";
                            PART_MaxTextBlock.Text = "no Max";
                            PART_DefTextBlock.Text = "no Def";

                            // hide textBlocks
                            PART_MinTextBlock.Visibility = System.Windows.Visibility.Hidden;
                            PART_MaxTextBlock.Visibility = System.Windows.Visibility.Hidden;
                            PART_DefTextBlock.Visibility = System.Windows.Visibility.Hidden;

                            // increase textbox
                            PART_NSTextBox.Width = 200;

                            break;
                        }

                    default:
                        {
                            throw new Exception("Type of Settings not supported");
                        }
                }

                // Runs once more after the switch so the state is set even when a Text assignment
                // raised no TextChanged.
                SetTextBlockColor();
            }
            catch (COMException exception)
            {
                // COM failures from the getters are only written to the console; any text fields
                // filled before the failure keep what they got.
                System.Console.Out.WriteLine("Error ! Not supported settings: " + exception.Message);
            }

            // Cleared after the try/catch, so a COM error from any getter still unmutes the
            // handler.
            this.SettingsHandler.IsMuted = false;
        }
        
        /// <summary>
        /// Detaches the four handlers so an unloaded control no longer reacts; a later Loaded
        /// attaches them again.
        /// </summary>
        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.PART_SetButton.Click -= new RoutedEventHandler(PART_SetButton_Click);
            this.PART_ResetButton.Click -= new RoutedEventHandler(PART_ResetButton_Click);
            this.PART_NSTextBox.KeyUp -= new KeyEventHandler(PART_NSTextBox_KeyUp);
            this.PART_NSTextBox.TextChanged -= new TextChangedEventHandler(this.NSTextBox_TextChanged);
        }
        
        /// <summary>
        /// Recolours on every edit, so the state turns Invalid as soon as the text stops matching
        /// the stored value.
        /// </summary>
        private void NSTextBox_TextChanged(object sender, RoutedEventArgs e)
        {
            SetTextBlockColor();
        }

        // The Set button is clicked
        private void PART_SetButton_Click(object sender, RoutedEventArgs e)
        {
            // Errors rethrown by SetValueToNS, such as COM failures, end up in this message box;
            // parse errors were already reported inside it.
            try
            {
                SetValueToNS(e);
                // Unlike the Return-key path, the text is not reread here: with a range of 0..10,
                // typing "15" and clicking Set stores 10 but leaves "15" in the box, which
                // SetTextBlockColor then marks Invalid.
                SetTextBlockColor();
            }
            catch (Exception exception)
            {
                MessageBox.Show("Error: " + exception.Message);
            }
        }

        // The Reset button is clicked
        private void PART_ResetButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ResetValueToNS changes only the stored setting, not the box text, so this
                // recolouring compares the old text with the new stored value; the text is brought
                // in line by Notify or GetValueFromNS.
                ResetValueToNS(e);
                SetTextBlockColor();
            }
            catch (Exception exception)
            {
                MessageBox.Show("Error: " + exception.Message);
            }
        }

        // A key is UP
        private void PART_NSTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // trigger update
            if (e.Key == Key.Return)
            {
                // Marking the key as handled stops other handlers along the route from treating
                // this Return as unhandled.
                e.Handled = true;

                // Parse errors never reach this catch: SetValueToNS puts back the stored text,
                // shows its own message and returns normally, so the steps below still run.
                try
                {
                    // commit the change
                    SetValueToNS(e);
                    // Provisional; SetTextBlockColor below recomputes the state from the refreshed
                    // text.
                    ValueState = TextBoxValueState.ValueState_Valid;

                    // in case of validated over or under range value, update textBox display
                    GetValueFromNS();
                    // Example with a range of 0..10 and text "15": SetValueToNS stores 10,
                    // GetValueFromNS rewrites the text to "10", and this call yields Valid, or
                    // Default if 10 is the default.
                    SetTextBlockColor();
                }
                catch (Exception exception)
                {
                    System.Windows.MessageBox.Show("Error: " + exception.Message);
                }
            }
        }

        #endregion UI events Handler
        #region Public methods over INSEvents inherited from NahimicSettingsControl -----------

        // callback function that run when Nahimic driver tells us that the setting value has changed
        public override void Notify(ENahimicSetting eSetting)
        {
            // Notifications for a missing or unsupported setting are ignored; eSetting is not
            // checked, so any notification delivered here rereads this control's own setting.
            if( !IsSettingValid )
            {
                return;
            }

            // GetValueFromNS mutes the handler while it writes the text, and the colour is then
            // recomputed against the new stored value.
            GetValueFromNS();
            SetTextBlockColor();
        }

        #endregion 
        #region private methods
        
        // check that the setting is valid
        private bool IsSettingValid
        {
            get
            {
                // Evaluated afresh on each access, querying the setting's type every time; true
                // only for bool, float, long and string, and a null setting counts as invalid
                // before any call is made on it.
                ENahimicSettingType settingType = new ENahimicSettingType();

                if (this.SettingsHandler.NSSetting == null)
                {
                    return false;
                }

                this.SettingsHandler.NSSetting.GetType(ref settingType);
                if ((settingType == ENahimicSettingType.NS_ST_BOOL) ||
                    (settingType == ENahimicSettingType.NS_ST_FLOAT) ||
                    (settingType == ENahimicSettingType.NS_ST_LONG) ||
                    (settingType == ENahimicSettingType.NS_ST_STRING))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        // Get the value for NS
        private void GetValueFromNS()
        {
            // Unlike the Loaded handler, this refreshes only the box text and leaves the Min, Max
            // and Def labels as they are.
            if (!IsSettingValid)
            {
                return;
            }

            ENahimicSettingType settingType = new ENahimicSettingType();
            this.SettingsHandler.NSSetting.GetType(ref settingType);

            switch (settingType)
            {
                case ENahimicSettingType.NS_ST_BOOL:
                    bool boolValue;
                    this.SettingsHandler.NSSetting.GetBoolSetting(out boolValue);
                    // When PART_NSTextBox is null the value is still read but not shown.
                    if (PART_NSTextBox != null)
                    {
                        // IsMuted brackets only the Text assignment, so anything that checks it
                        // during the TextChanged this raises sees the control as muted.
                        this.SettingsHandler.IsMuted = true;
                        PART_NSTextBox.Text = boolValue.ToString();
                        this.SettingsHandler.IsMuted = false;
                    }
                    break;

                case ENahimicSettingType.NS_ST_FLOAT:
                    float floatValue;
                    this.SettingsHandler.NSSetting.GetFloatSetting(out floatValue);
                    if (PART_NSTextBox != null)
                    {
                        this.SettingsHandler.IsMuted = true;
                        PART_NSTextBox.Text = floatValue.ToString();
                        this.SettingsHandler.IsMuted = false;
                    }
                    break;

                case ENahimicSettingType.NS_ST_LONG:
                    int intValue;
                    this.SettingsHandler.NSSetting.GetLongSetting(out intValue);
                    if (PART_NSTextBox != null)
                    {
                        this.SettingsHandler.IsMuted = true;
                        PART_NSTextBox.Text = intValue.ToString();
                        this.SettingsHandler.IsMuted = false;
                    }
                    break;

                case ENahimicSettingType.NS_ST_STRING:
                    string stringValue;
                    this.SettingsHandler.NSSetting.GetStringSetting(out stringValue);
                    if (PART_NSTextBox != null)
                    {
                        this.SettingsHandler.IsMuted = true;
                        PART_NSTextBox.Text = stringValue;
                        this.SettingsHandler.IsMuted = false;
                    }
                    break;
            }
        }

        // set the textbox value to the NS value
        private void SetValueToNS(RoutedEventArgs e)
        {
            // While muted, nothing is written and ValueChanged is not raised.
            if (this.SettingsHandler.IsMuted)
            {
                return;
            }

            ENahimicSettingType settingType = new ENahimicSettingType();
            this.SettingsHandler.NSSetting.GetType(ref settingType);

            switch (settingType)
            {
                case ENahimicSettingType.NS_ST_BOOL:
                    {
                        bool value;
                        // The stored value is read first so that a failed parse can put it back
                        // into the box.
                        this.SettingsHandler.NSSetting.GetBoolSetting(out value);

                        try
                        {
                            // bool.Parse accepts "True" or "false" in any letter case, with
                            // surrounding white space; any other text throws FormatException.
                            bool userValue = bool.Parse(PART_NSTextBox.Text);
                            // Writes only when the value differs, but ValueChanged is raised after
                            // the switch either way.
                            if (value != userValue)
                            {
                                this.SettingsHandler.NSSetting.SetBoolSetting(userValue);
                            }
                        }
                        catch (Exception exception)
                        {
                            // Any failure first restores the box to the stored value. Parse errors
                            // are reported and swallowed, returning before ValueChanged is raised,
                            // while others such as COM errors are rethrown to the caller.
                            PART_NSTextBox.Text = value.ToString();

                            if ((exception is System.FormatException) || (exception is System.OverflowException))
                            {
                                MessageBox.Show("Invalid Value (" + exception.Message + ") !");
                                return;
                            }
                            throw;
                        }
                        break;
                    }

                case ENahimicSettingType.NS_ST_FLOAT:
                    {
                        float value;
                        this.SettingsHandler.NSSetting.GetFloatSetting(out value);

                        try
                        {
                            float minValue, maxValue, defValue;
                            this.SettingsHandler.NSSetting.GetFloatTraits(out defValue, out minValue, out maxValue);

                            // convert and range check the value
                            float userValue = float.Parse(PART_NSTextBox.Text);
                            // Example with a range of 0..10: "15" gives Min(15,10)=10 and then
                            // Max(10,0)=10, while "-3" gives Min(-3,10)=-3 and then Max(-3,0)=0.
                            userValue = System.Math.Min(userValue, maxValue);	// in case maxValue < userValue
                            userValue = System.Math.Max(userValue, minValue);	// in case userValue < minValue

                            if (value != userValue)
                            {
                                this.SettingsHandler.NSSetting.SetFloatSetting(userValue);
                            }
                        }
                        catch (Exception exception)
                        {
                            PART_NSTextBox.Text = value.ToString();

                            if ((exception is System.FormatException) || (exception is System.OverflowException))
                            {
                                MessageBox.Show("Invalid Value (" + exception.Message + ") !");
                                return;
                            }
                            throw;
                        }

                        break;
                    }

                case ENahimicSettingType.NS_ST_LONG:
                    {
                        int value;
                        this.SettingsHandler.NSSetting.GetLongSetting(out value);

                        try
                        {
                            int minValue, maxValue, defValue;
                            this.SettingsHandler.NSSetting.GetLongTraits(out defValue, out minValue, out maxValue);

                            // convert and range check the value
                            int userValue = int.Parse(PART_NSTextBox.Text);
                            // int.Parse above throws OverflowException for text outside the 32-bit
                            // range, such as "3000000000", which the catch reports like a format
                            // error; otherwise the same clamping as for floats applies.
                            userValue = System.Math.Min(userValue, maxValue);	// in case maxValue < userValue
                            userValue = System.Math.Max(userValue, minValue);	// in case userValue < minValue

                            if (value != userValue)
                            {
                                this.SettingsHandler.NSSetting.SetLongSetting(userValue);
                            }
                        }
                        catch (Exception exception)
                        {
                            PART_NSTextBox.Text = value.ToString();

                            if ((exception is System.FormatException) || (exception is System.OverflowException))
                            {
                                MessageBox.Show("Invalid Value (" + exception.Message + ") !");
                                return;
                            }
                            throw;
                        }
                        break;
                    }

                case ENahimicSettingType.NS_ST_STRING:
                    {
                        string value;
                        this.SettingsHandler.NSSetting.GetStringSetting(out value);

                        try
                        {
                            // Strings are written verbatim, with no parsing or clamping.
                            string userValue = PART_NSTextBox.Text;
                            if (value != userValue)
                            {
                                this.SettingsHandler.NSSetting.SetStringSetting(userValue);
                            }
                        }
                        catch (Exception exception)
                        {
                            PART_NSTextBox.Text = value;

                            if ((exception is System.FormatException) || (exception is System.OverflowException))
                            {
                                MessageBox.Show("Invalid Value (" + exception.Message + ") !");
                                return;
                            }
                            throw;
                        }

                        break;
                    }
            }

            // Raised after every completed pass through the switch, including when the value was
            // unchanged and nothing was written.
            if (ValueChangedEventHandler != null)
            {
                ValueChangedEventHandler(this, e);
            }
        }

        /// <summary>
        /// Restores the setting's default: bool, float and long take it from their traits, and a
        /// string is reset to the empty string. Like SetValueToNS, it does nothing while muted and
        /// raises ValueChanged afterwards even when nothing was written.
        /// </summary>
        private void ResetValueToNS(RoutedEventArgs e)
        {
            if (this.SettingsHandler.IsMuted)
            {
                return;
            }

            ENahimicSettingType settingType = new ENahimicSettingType();
            this.SettingsHandler.NSSetting.GetType(ref settingType);

            switch (settingType)
            {
                case ENahimicSettingType.NS_ST_BOOL:
                    {
                        bool value;
                        this.SettingsHandler.NSSetting.GetBoolSetting(out value);

                        bool defValue;
                        this.SettingsHandler.NSSetting.GetBoolTraits(out defValue);

                        if (value != defValue)
                        {
                            this.SettingsHandler.NSSetting.SetBoolSetting(defValue);
                        }

                        break;
                    }

                case ENahimicSettingType.NS_ST_FLOAT:
                    {
                        float value;
                        this.SettingsHandler.NSSetting.GetFloatSetting(out value);

                        float minValue, maxValue, defValue;
                        this.SettingsHandler.NSSetting.GetFloatTraits(out defValue, out minValue, out maxValue);

                        // The float comparison is exact, so a stored value that differs from the
                        // default by any amount is overwritten.
                        if (value != defValue)
                        {
                            this.SettingsHandler.NSSetting.SetFloatSetting(defValue);
                        }

                        break;
                    }

                case ENahimicSettingType.NS_ST_LONG:
                    {
                        int value;
                        this.SettingsHandler.NSSetting.GetLongSetting(out value);

                        int minValue, maxValue, defValue;
                        this.SettingsHandler.NSSetting.GetLongTraits(out defValue, out minValue, out maxValue);

                        if (value != defValue)
                        {
                            this.SettingsHandler.NSSetting.SetLongSetting(defValue);
                        }

                        break;
                    }

                case ENahimicSettingType.NS_ST_STRING:
                    {
                        // Strings have no default trait, so the empty string serves as their
                        // default here and in SetTextBlockColor.
                        string defValue = "";
                        string value;
                        this.SettingsHandler.NSSetting.GetStringSetting(out value);

                        if (value != defValue)
                        {
                            this.SettingsHandler.NSSetting.SetStringSetting(defValue);
                        }

                        break;
                    }
            }

            if (ValueChangedEventHandler != null)
            {
                ValueChangedEventHandler(this, e);
            }
        }

        #endregion

        #region private methods

        // set the text block colors
        private void SetTextBlockColor()
        {
            // Compares the box text with the stored value's ToString text, not with parsed
            // numbers, so "0.50" against a stored 0.5 counts as Invalid even though it would store
            // the same value. Matching text gives Default when the value equals its default and
            // Valid otherwise.
            ENahimicSettingType settingType = new ENahimicSettingType();
            this.SettingsHandler.NSSetting.GetType(ref settingType);

            switch (settingType)
            {
                case ENahimicSettingType.NS_ST_BOOL:
                    {
                        bool value;
                        this.SettingsHandler.NSSetting.GetBoolSetting(out value);

                        bool defValue;
                        this.SettingsHandler.NSSetting.GetBoolTraits(out defValue);

                        // Example: with a stored true and a default of false, the text "True"
                        // gives Valid, but "true" gives Invalid because bool.ToString yields
                        // "True".
                        if (PART_NSTextBox.Text == value.ToString())
                        {
                            if (value == defValue)
                            {
                                ValueState = TextBoxValueState.ValueState_Default;
                            }
                            else
                            {
                                ValueState = TextBoxValueState.ValueState_Valid;
                            }
                        }
                        else
                        {
                            ValueState = TextBoxValueState.ValueState_Invalid;
                        }

                        break;
                    }

                case ENahimicSettingType.NS_ST_FLOAT:
                    {
                        float value;
                        this.SettingsHandler.NSSetting.GetFloatSetting(out value);

                        float minValue, maxValue, defValue;
                        this.SettingsHandler.NSSetting.GetFloatTraits(out defValue, out minValue, out maxValue);

                        if (PART_NSTextBox.Text == value.ToString())
                        {
                            if (value == defValue)
                            {
                                ValueState = TextBoxValueState.ValueState_Default;
                            }
                            else
                            {
                                ValueState = TextBoxValueState.ValueState_Valid;
                            }
                        }
                        else
                        {
                            ValueState = TextBoxValueState.ValueState_Invalid;
                        }

                        break;
                    }

                case ENahimicSettingType.NS_ST_LONG:
                    {
                        int value;
                        this.SettingsHandler.NSSetting.GetLongSetting(out value);

                        int minValue, maxValue, defValue;
                        this.SettingsHandler.NSSetting.GetLongTraits(out defValue, out minValue, out maxValue);

                        if (PART_NSTextBox.Text == value.ToString())
                        {
                            if (value == defValue)
                            {
                                ValueState = TextBoxValueState.ValueState_Default;
                            }
                            else
                            {
                                ValueState = TextBoxValueState.ValueState_Valid;
                            }
                        }
                        else
                        {
                            ValueState = TextBoxValueState.ValueState_Invalid;
                        }

                        break;
                    }

                case ENahimicSettingType.NS_ST_STRING:
                    {
                        string defValue = "";
                        string value;
                        this.SettingsHandler.NSSetting.GetStringSetting(out value);

                        if (PART_NSTextBox.Text == value)
                        {
                            if (value == defValue)
                            {
                                ValueState = TextBoxValueState.ValueState_Default;
                            }
                            else
                            {
                                ValueState = TextBoxValueState.ValueState_Valid;
                            }
                        }
                        else
                        {
                            ValueState = TextBoxValueState.ValueState_Invalid;
                        }

                        break;
                    }
            }
        }
        #endregion 
        #region Template management
        /// <summary>
        /// Picks up each named part from the template when it is present, keeping the existing
        /// field otherwise, and then attaches the four handlers; the Loaded handler removes them
        /// before attaching them again.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // GetTemplateChild returns null for a part the template lacks, and the as cast also
            // gives null for an element of the wrong type, so in both cases the field keeps its
            // previous value.
            TextBox NSTextBox = GetTemplateChild("PART_NSTextBox") as TextBox;
            if (NSTextBox != null)
            {
                PART_NSTextBox = NSTextBox;
            }
            NSTextBox = null;

            Button SetButton = GetTemplateChild("PART_SetButton") as Button;
            if (SetButton != null)
            {
                PART_SetButton = SetButton;
            }
            SetButton = null;

            Button ResetButton = GetTemplateChild("PART_ResetButton") as Button;
            if (ResetButton != null)
            {
                PART_ResetButton = ResetButton;
            }
            ResetButton = null;

            TextBlock MinTextBlock = GetTemplateChild("PART_MinTextBlock") as TextBlock;
            if (MinTextBlock != null)
            {
                PART_MinTextBlock = MinTextBlock;
            }
            MinTextBlock = null;

            TextBlock MaxTextBlock = GetTemplateChild("PART_MaxTextBlock") as TextBlock;
            if (MaxTextBlock != null)
            {
                PART_MaxTextBlock = MaxTextBlock;
            }
            MaxTextBlock = null;

            TextBlock DefTextBlock = GetTemplateChild("PART_DefTextBlock") as TextBlock;
            if (DefTextBlock != null)
            {
                PART_DefTextBlock = DefTextBlock;
            }
            DefTextBlock = null;

            // attach implementation for template part sutomagically..
            this.PART_SetButton.Click += new RoutedEventHandler(PART_SetButton_Click);
            this.PART_ResetButton.Click += new RoutedEventHandler(PART_ResetButton_Click);
            this.PART_NSTextBox.KeyUp += new KeyEventHandler(PART_NSTextBox_KeyUp);
            this.PART_NSTextBox.TextChanged += new TextChangedEventHandler(this.NSTextBox_TextChanged);
        }
        #endregion
    }
}
