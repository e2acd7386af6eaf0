/*
 * Presents reverb presets in a combo box and keeps its selection in step with an integer setting
 * read and written through SettingsHandler.NSSetting. On load, an empty ReverbList is filled from
 * Reverb.sPredefinedReverbs; replacing ReverbList calls UpdateItemSource, which selects the entry
 * whose Id equals the setting. User selections write the chosen Id back, and Notify reselects the
 * matching entry when the setting changes elsewhere.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
	/// <summary>
	/// Interaction logic for NahimicSettingsReverbComboBox.xaml
	/// </summary>
	[TemplatePart(Name = "PART_NSReverbComboBox", Type = typeof(ComboBox))]
	public partial class NahimicSettingsReverbComboBox : ZaldeNix.SettingsUserControl
	{
        public static readonly DependencyProperty ReverbListProperty = DependencyProperty.Register("ReverbList",
            typeof(ReverbList), typeof(NahimicSettingsReverbComboBox), new FrameworkPropertyMetadata {
				PropertyChangedCallback = OnReverbListChanged
			});
		
		/// <summary>
		/// Any change to ReverbList, including setting it to null, rebinds the items and reselects.
		/// </summary>
		private static void OnReverbListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((NahimicSettingsReverbComboBox)d).UpdateItemSource();
		}
		
		public ReverbList ReverbList
		{
			get
			{
				return (ReverbList)GetValue(ReverbListProperty);
			}
			set
			{
				SetValue(ReverbListProperty, value);
			}
		}

		public NahimicSettingsReverbComboBox() : base()
		{
			InitializeComponent();
            NSetting = ENahimicSetting.ENS_LAST;
			PART_NSReverbComboBox.DataContext = this;
		}
		
		/// <summary>
		/// No break in the loop, so with duplicate Ids the last match is selected; when no Id
		/// matches, the previous selection is kept.
		/// </summary>
		private void UpdateItemSource()
		{
			PART_NSReverbComboBox.ItemsSource = this.ReverbList;
			if (this.ReverbList == null)
			{
				PART_NSReverbComboBox.SelectedItem = null;
			}
			else
			{
                int value = 0;
                SettingsHandler.NSSetting.GetLongSetting(out value);
                foreach (Reverb rev in this.ReverbList)
				{
                    if (rev.Id == value)
                    {
                        PART_NSReverbComboBox.SelectedItem = rev;
                    }
				}
			}
		}

        /// <summary>
        /// Writes only when the Id differs from the stored value, so selections made by
        /// UpdateItemSource or Notify, which already match the setting, cause no write.
        /// </summary>
        private void NSReverbComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Reverb selected = (Reverb)PART_NSReverbComboBox.SelectedItem;

            if (selected != null)
            {
                int currenthSetReverbId = 0;
                SettingsHandler.NSSetting.GetLongSetting(out currenthSetReverbId);

                int SelReverbId = selected.Id;

                if (currenthSetReverbId != SelReverbId)
                {
                    SettingsHandler.NSSetting.SetLongSetting(SelReverbId);
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// Invoked when this control is loaded into memory.
        /// </summary>
        /// <param name="sender">Object performing the action</param>
        /// <param name="e">Arguments corresponding to this event</param>
        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
			try
			{
				// Assigning the new empty list already triggers UpdateItemSource; the items are
				// added afterwards, so the explicit call below does the actual selection.
				if (this.ReverbList == null)
				{
					this.ReverbList = new ReverbList();
					foreach (Reverb rev in Reverb.sPredefinedReverbs)
					{
						this.ReverbList.Add(rev);
					}
				}
				UpdateItemSource();
                // Subscribed only after the initial selection. A COMException raised before this
                // line skips the subscription, leaving the control display-only.
                PART_NSReverbComboBox.SelectionChanged += new SelectionChangedEventHandler(NSReverbComboBox_SelectionChanged);
            }
			catch (COMException pException)
			{
				System.Console.Out.WriteLine("Error ! Not supported settings: " + pException.Message );
			}
        }

        /// <summary>
        /// Invoked when this control is unloaded from memory
        /// </summary>
        /// <param name="sender">Object performing the action</param>
        /// <param name="e">Arguments corresponding to this event</param>
        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate for the same instance and method removes the one added in Loaded.
            PART_NSReverbComboBox.SelectionChanged -= new SelectionChangedEventHandler(NSReverbComboBox_SelectionChanged);
        }

        #endregion Event Handlers

        #region Event Handlers from SettingsUserControl
        public override void Notify(NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
			if(this.ReverbList == null)
			{
				return;
			}
			
			int pReverb;
			this.SettingsHandler.NSSetting.GetLongSetting(out pReverb);
			Reverb selItem = (Reverb)PART_NSReverbComboBox.SelectedItem;
			// Reselects only on a mismatch. The SelectionChanged this causes finds the Ids equal
			// and writes nothing.
			if(selItem == null || selItem.Id != pReverb)
			{
				foreach (Reverb rev in this.ReverbList)
				{
					if(rev.Id == pReverb)
					{
						PART_NSReverbComboBox.SelectedItem = rev;
					}
				}
			}
        }

        #endregion Event Handlers from SettingsUserControl

        public override void  OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Replaces the generated field only when the template supplies a ComboBox with that
            // name.
            ComboBox cmbBox = GetTemplateChild("PART_NSReverbComboBox") as ComboBox;
            if (cmbBox != null)
                this.PART_NSReverbComboBox = cmbBox;
        }
    }
}
