/*
 * Lets the user pick a text file of comma-separated numbers and writes them as a float array into
 * this control's setting. The load button's click handler is attached once, by whichever of Loaded
 * or OnApplyTemplate runs first. The handler parses the file and passes the result to the settings
 * handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Globalization;
using NahimicSettingsControlLib;
using System.IO;

namespace ZaldeNix
{
    /// <summary>
    /// Interaction logic for FloatArrayControl.xaml
    /// </summary>
    [TemplatePart(Name = "PART_Label", Type = typeof(Label))]
    [TemplatePart(Name = "PART_LoadButton", Type = typeof(Button))]
    public partial class FloatArrayControl : SettingsUserControl
    {
        /// <summary>
        /// Guard that attaches the click handler once, even though Initialize runs from both Loaded
        /// and OnApplyTemplate.
        /// </summary>
        bool _isInitialized = false;
        public FloatArrayControl()
        {
            InitializeComponent();
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        void Initialize()
        {
            if (!_isInitialized)
            {
                PART_LoadButton.Click += PART_LoadButton_Click;

            }
            _isInitialized = true;
        }

        void PART_LoadButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog CSVFileDialog = new Microsoft.Win32.OpenFileDialog();

            if (CSVFileDialog.ShowDialog() == true)
            {
                string filename = CSVFileDialog.FileName;
                try
                {
                    string csvDataString = File.ReadAllText(filename);
                    // Values are split on commas only. Invariant culture makes the dot the decimal
                    // mark, and NumberStyles.Float accepts surrounding whitespace, so "0.5,
                    // 1,-2\n" gives 0.5, 1 and -2 with a count of 3. An empty file or a trailing
                    // comma yields an empty entry, which fails to parse.
                    var splitCSVString = csvDataString.Split(',');
                    float[] floatsInCSV = new float[splitCSVString.Count()];
                    for (int i = 0; i < splitCSVString.Count(); ++i)
                    {
                        if (!float.TryParse(splitCSVString[i], NumberStyles.Float, CultureInfo.InvariantCulture, out floatsInCSV[i]))
                        {
                            // One unparsable entry aborts the whole load, and nothing is written
                            // to the setting.
                            throw new FormatException("Not a number: " + splitCSVString[i]);
                        }
                    }
                    FltArray fltArr = new FltArray() { afArray = floatsInCSV.ToArray(), nCount = floatsInCSV.Count() };
                    this.SettingsHandler.NSSetting.SetFltArraySetting(fltArr);
                }
                catch (Exception exception)
                {
                    // Errors from reading the file, parsing it or setting the value are shown in a
                    // message box instead of propagating.
                    MessageBox.Show("Error: " + exception.Message);
                }
            }
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Label label = this.GetTemplateChild("PART_Label") as Label;
            if (label != null)
            {
                PART_Label = label;
            }
            label = null;

            Button button = this.GetTemplateChild("PART_LoadButton") as Button;
            if (button != null)
            {
                PART_LoadButton = button;
            }
            button = null;
            Initialize();
        }

    }
}
