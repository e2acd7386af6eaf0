using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Management;

namespace UISonicStudioSC
{
    internal class DynamicVersionInfo
    {
        /// <summary>
        /// Every signed driver is checked against every supported product ID, ignoring case. The
        /// first driver whose provider name also contains the fixed provider string supplies the
        /// version. If none matches, the method returns "- NA -".
        /// </summary>
        public static string FirmwareVersion()
        {
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_PnPSignedDriver");
            using ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject queryObj in collection)
            {
                // Formatting through "{0}" turns a missing (null) property into an empty string
                // instead of throwing.
                string HWID = string.Format("{0}", queryObj["HardWareID"]);
                string DriverProviderName = string.Format("{0}", queryObj["DriverProviderName"]);
                for (int index = 0; index < ProductInfos.SupportedProductsInfo.NumSupportedProduct; index++)
                {
                    if (HWID.ToLower().Contains(ProductInfos.SupportedProductsInfo.ProductID[index].ToLower()) &&
                        DriverProviderName.ToLower().Contains("a-volute"))
                    {
                        return ExtractFWVersion(queryObj["HardWareID"].ToString());
                    }
                }
            }
            return "- NA -";
        }
                                      
        /// <summary>
        /// The hardware ID is split on '&amp;', and the first segment whose text before '_' is
        /// exactly "REV" (case-sensitive) is parsed as a number. Example: "REV_0123" gives 123, so
        /// major 1 and minor 23 produce "v1.23". "REV_0105" gives 105, and the minor part is
        /// zero-padded to "v1.05".
        /// </summary>
        private static string ExtractFWVersion(string HardwareIDString)
        {
            string[] HWIDS = HardwareIDString.Split('&');

            foreach(string st in HWIDS)
            {
                string[] RevParam = st.Split('_');
                if (RevParam[0] == "REV")
                {
                    int major, minor;
                    string FWVer;
                    major = Convert.ToInt32(RevParam[1])/100;
                    minor = Convert.ToInt32(RevParam[1])%100;

                    if (minor < 10)
                    {
                        FWVer = "v" + major.ToString() + ".0" + minor.ToString();
                    }
                    else
                    {
                        FWVer = "v" + major.ToString() + "." + minor.ToString();
                    }
                    return FWVer;  
                }
            }

            return "- NA -";
        }

        /// <summary>
        /// Uses the same split to return the text after "PID_", or an empty string when no PID
        /// segment exists.
        /// </summary>
        private static string ExtractProductID(string HardwareIDString)
        {
            string productID = "";

            string[] HWIDS = HardwareIDString.Split('&');

            foreach (string st in HWIDS)
            {
                string[] RevParam = st.Split('_');
                if (RevParam[0] == "PID")
                {
                    productID = RevParam[1];
                    return productID;
                }
            }

            return productID;
        }
    }

    /// <summary>
    /// Interaction logic for AboutInfo.xaml
    /// </summary>
    public partial class AboutInfo : UserControl
    {
        public AboutInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The text is rebuilt on every Loaded event, so the firmware query runs again each time.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeAboutText();
        }

        /// <summary>
        /// The control is only hidden, so Loaded does not fire again until it is reloaded.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The fixed strings and the two version lookups are assembled into TextBlock inlines in
        /// display order.
        /// </summary>
        public void InitializeAboutText()
        {
            Run runWebSite = new Run("(C) 2016, BRIVERIATeKcomputer.Inc");
            Run runWebURL = new Run("www.briveria.example");


            const string AboutText = "SONIC STUDIO v1.1.22";

            String CMediaBoxVersion = GetCmediaBoxVersion();
            String CMediaFWVersion = "Sound Card FW " + DynamicVersionInfo.FirmwareVersion();
               
            Run runSectionAbout = new Run(AboutText);

               
            Run runLinkabout = new Run("BRIVERIA information: ");

            Hyperlink hyperlink = new Hyperlink(runWebURL);
            hyperlink.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(RunWebSite);
            hyperlink.NavigateUri = new Uri("http://www.briveria.example");

            // Setting Text replaces all existing inlines, so repeated calls do not stack duplicate
            // content.
            AboutInfoTextBlock.Text = String.Empty;
            AboutInfoTextBlock.Inlines.Add(runSectionAbout);
            AboutInfoTextBlock.Inlines.Add(Environment.NewLine);
            AboutInfoTextBlock.Inlines.Add(CMediaFWVersion);
            AboutInfoTextBlock.Inlines.Add(Environment.NewLine);

            // The box version line, and its line break, appear only when a version was found.
            if(CMediaBoxVersion != "")
            {
                AboutInfoTextBlock.Inlines.Add(CMediaBoxVersion);
                AboutInfoTextBlock.Inlines.Add(Environment.NewLine);
            }

            AboutInfoTextBlock.Inlines.Add(Environment.NewLine);
            AboutInfoTextBlock.Inlines.Add(runLinkabout);
            AboutInfoTextBlock.Inlines.Add(hyperlink);
            AboutInfoTextBlock.Inlines.Add(Environment.NewLine);
            AboutInfoTextBlock.Inlines.Add(Environment.NewLine);
            AboutInfoTextBlock.Inlines.Add(runWebSite);
        }

        /// <summary>
        /// The first library is asked first; the second is used only when the first returns an
        /// empty string.
        /// </summary>
        private string GetCmediaBoxVersion()
        {
            string CMediaBoxVersion = StrixRaidModeLib.GetStrixBoxVersion();
            if (CMediaBoxVersion == "")
            {
                CMediaBoxVersion = ROG71BoxControlLib.GetFWVersion();
            }
            return CMediaBoxVersion;
        }

        private void RunWebSite(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute lets the system open the address with its default handler; any
                // failure is shown in a message box.
                Process.Start(new ProcessStartInfo("http://www.briveria.example") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error: " + ex.Message);
            }
        }
    }
}
