/*
 * On/off combo box bound to a boolean setting through SettingsHandler. On load it shows the value
 * of the handler's NSSetting and only then attaches its selection handler. A user selection writes
 * the chosen state to each setting in the handler's list that differs, updates State and raises
 * SelectionChanged, while Notify moves the selection to match NSSetting. Every entry point returns
 * early unless NSSetting exists and is of boolean type. IsMuted is raised around selection changes
 * made in code, so UpdateNSSetting does not write them back.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_ComboBoxItem_Off", Type = typeof(ComboBoxItem))]
    [TemplatePart(Name = "PART_ComboBox", Type = typeof(ComboBox))]
    [TemplatePart(Name = "PART_ComboBoxItem_On", Type = typeof(ComboBoxItem))]
    public partial class NahimicSettingsOnOffComboBox : SettingsUserControl
    {
        /// <summary>
        /// Raised after the settings are written and State is updated, with the combo box's own
        /// sender and arguments.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Mirrors whether the On item is selected.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(bool), typeof(NahimicSettingsOnOffComboBox));

        public bool State
        {
            get { return (bool)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public NahimicSettingsOnOffComboBox() : base()
        {
            InitializeComponent();
        }

        public NahimicSettingsOnOffComboBox(bool bExpertMode) : base(bExpertMode)
        {
            InitializeComponent();
        }

        // Handlers
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
            {
                return;
            }

            // Muted while the initial selection is set from the stored value.
            SettingsHandler.IsMuted = true;
            bool bTmp;
            SettingsHandler.NSSetting.GetBoolSetting(out bTmp);
            if (bTmp)
            {
                this.PART_ComboBox.SelectedItem = this.PART_ComboBoxItem_On;
            }
            else
            {
                this.PART_ComboBox.SelectedItem = this.PART_ComboBoxItem_Off;
            }
            this.State = bTmp;
            UpdateNSSetting();
            // The handler is attached only after the initial selection is set, so loading does not
            // raise SelectionChanged.
            PART_ComboBox.SelectionChanged += new SelectionChangedEventHandler(PART_ComboBox_SelectionChanged);
            SettingsHandler.IsMuted = false;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
            {
                return;
            }

            // Detaching on unload keeps a later reload from attaching the handler a second time.
            PART_ComboBox.SelectionChanged -= new SelectionChangedEventHandler(PART_ComboBox_SelectionChanged);
        }

        private void PART_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsSettingValid)
            {
                return;
            }

            // For changes made in code, UpdateNSSetting returns at once because IsMuted is set,
            // but State is still updated and SelectionChanged still raised.
            UpdateNSSetting();
            this.State = (this.PART_ComboBox.SelectedItem == this.PART_ComboBoxItem_On);
            if (SelectionChanged != null)
            {
                SelectionChanged(sender, e);
            }
        }

        public override void Notify(NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
            if (!IsSettingValid)
            {
                return;
            }

            UpdateComboBox();
        }

        /// <summary>
        /// False when NSSetting is missing or is not boolean, which turns every handler into a
        /// no-op.
        /// </summary>
        private bool IsSettingValid
        {
            get
            {
                if (SettingsHandler.NSSetting == null)
                {
                    return (false);
                }

                // GetType here is the library's method with a ref parameter, not object.GetType.
                NahimicSettingsControlLib.ENahimicSettingType eType = new NahimicSettingsControlLib.ENahimicSettingType();
                SettingsHandler.NSSetting.GetType(ref eType);

                if (eType != NahimicSettingsControlLib.ENahimicSettingType.KS_SETTING_BOOL)
                {
                    return (false);
                }

                return (true);
            }
        }

        private void UpdateNSSetting()
        {
            if (SettingsHandler.IsMuted)
            {
                return;
            }

            // True only when the On item is selected; the Off item or no selection both mean
            // false.
            bool tmpVal = (this.PART_ComboBox.SelectedItem == this.PART_ComboBoxItem_On);
            bool curSetting;
            // Every setting in the list is compared, and only those that differ are written.
            foreach (NahimicSettingsControlLib.INSSetting nsSetting in SettingsHandler.NSSettingList)
            {

                nsSetting.GetBoolSetting(out curSetting);
                if (curSetting != tmpVal)
                {
                    nsSetting.SetBoolSetting(tmpVal);
                }
            }
        }

        private void UpdateComboBox()
        {
            // The selection changes only when the shown state differs from NSSetting's stored
            // value.
            bool tmpVal = (this.PART_ComboBox.SelectedItem == this.PART_ComboBoxItem_On);
            bool curSetting;
            SettingsHandler.NSSetting.GetBoolSetting(out curSetting);
            if (tmpVal != curSetting)
            {
                SettingsHandler.IsMuted = true;
                if (curSetting)
                {
                    this.PART_ComboBox.SelectedItem = this.PART_ComboBoxItem_On;
                }
                else
                {
                    this.PART_ComboBox.SelectedItem = this.PART_ComboBoxItem_Off;
                }
                SettingsHandler.IsMuted = false;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ComboBox tmpControl;
            ComboBoxItem tmpItem;

            // Each template part replaces its generated field only when the template provides it.
            tmpControl = this.GetTemplateChild("PART_ComboBox") as ComboBox;
            if (tmpControl != null)
            {
                this.PART_ComboBox = tmpControl;
            }
            tmpControl = null;

            tmpItem = this.GetTemplateChild("PART_ComboBoxItem_On") as ComboBoxItem;
            if (tmpItem != null)
            {
                this.PART_ComboBoxItem_On = tmpItem;
            }
            tmpItem = null;

            tmpItem = this.GetTemplateChild("PART_ComboBoxItem_Off") as ComboBoxItem;
            if (tmpItem != null)
            {
                this.PART_ComboBoxItem_Off = tmpItem;
            }
            tmpItem = null;
        }
    }
}
