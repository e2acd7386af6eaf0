/*
 * Drop-down for choosing an ENahimicSettingDevice value, kept in NSTarget, which defaults to
 * Global. On load the combo box lists every enum value and selects NSTarget before its handler is
 * attached, so the initial selection raises nothing. Each later choice writes NSTarget and is
 * re-raised as SelectionChanged with the combo box as sender. Setting NSTarget after load does not
 * update the combo box, since nothing watches the property.
 */
namespace ZaldeNix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using NahimicSettingsControlLib;

    /// <summary>
    /// Interaction logic for TargetSelector.xaml
    /// </summary>
    [TemplatePart(Name = "PART_NSTargetComboBox", Type = typeof(ComboBox))]
    public partial class TargetSelector : UserControl
    {
        public static readonly DependencyProperty NSTargetProperty =
            DependencyProperty.Register("NSTarget", typeof(ENahimicSettingDevice), typeof(TargetSelector),
                new PropertyMetadata(ENahimicSettingDevice.Global));

        public ENahimicSettingDevice NSTarget
        {
            get { return (ENahimicSettingDevice)GetValue(NSTargetProperty); }
            set { SetValue(NSTargetProperty, value); }
        }

        /// <summary>
        /// Built once from the enum's values and shared by every instance.
        /// </summary>
        static List<ENahimicSettingDevice> _NSTargetList = Enum.GetValues(typeof(ENahimicSettingDevice)).Cast<ENahimicSettingDevice>().ToList();

        public TargetSelector()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PART_NSTargetComboBox.ItemsSource = _NSTargetList;
            PART_NSTargetComboBox.SelectedItem = NSTarget;
            PART_NSTargetComboBox.SelectionChanged += PART_NSTargetComboBox_SelectionChanged;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Items are cleared while the handler is still attached, so it runs once more with no
            // selection before being removed.
            PART_NSTargetComboBox.ItemsSource = null;
            PART_NSTargetComboBox.SelectionChanged -= PART_NSTargetComboBox_SelectionChanged;
        }

        private void PART_NSTargetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the items leaves no selection
            if (PART_NSTargetComboBox.SelectedItem == null)
            {
                return;
            }
            NSTarget = (ENahimicSettingDevice)PART_NSTargetComboBox.SelectedItem;
            if (SelectionChanged != null)
            {
                SelectionChanged(sender, e);
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Adopts the template's combo box when the applied template supplies one.
            ComboBox part = GetTemplateChild("PART_NSTargetComboBox") as ComboBox;
            if (part != null)
                this.PART_NSTargetComboBox = part; 
        }
    }
}
