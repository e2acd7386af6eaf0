/*
 * Reads and writes string values under the current user's
 * SOFTWARE\<vendor>\ProductName\ProductVersion key, with an optional subkey path appended.
 * Exceptions are swallowed in both directions, so neither method throws to its caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace UISonicStudioSC
{
    class RegistryUtil
    {
        public static string ProductName = "nhBriveriaStrix";
        public static string ProductVersion = "1";

        public static string GetHKCURegistryKeyValue(string sPath, string sKey, string sDefaultValue)
        {
            // With sPath "Audio" the key becomes ...\ProductName\ProductVersion\Audio, and an
            // empty sPath uses the product key itself.
            String RegPath = "SOFTWARE\\BRIVERIATeKcomputer.Inc\\" + ProductName + "\\" + ProductVersion;
            if (sPath != "")
                RegPath = RegPath + "\\" + sPath;

            // Stays "" if anything below throws, including a non-string value failing the cast. In
            // that case callers get "" rather than sDefaultValue.
            string sResult = "";
           
            try
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(RegPath);
                
                if (rk != null)
                {
                    string sValue = (string)rk.GetValue(sKey);
                    if (sValue != null)
                        sResult = sValue;
                    else
                        sResult = sDefaultValue;
                        
                    rk.Close();
                }
                else
                {
                    sResult = sDefaultValue;
                }
            }
            catch (Exception)
            {
            }

            return sResult;
        }

        public static void SetHKCURegistryKeyValue(string sPath, string sKey, string sValue)
        {
            String RegPath = "SOFTWARE\\BRIVERIATeKcomputer.Inc\\" + ProductName + "\\" + ProductVersion;
            if (sPath != "")
                RegPath = RegPath + "\\" + sPath;

            try
            {
                // CreateSubKey opens the key for writing and creates any missing levels of the
                // path.
                RegistryKey rk = Registry.CurrentUser.CreateSubKey(RegPath);

                if (rk != null)
                {
                    // Stored as a string value; an exception such as denied access is dropped
                    // without any sign to the caller.
                    rk.SetValue(sKey, sValue);
                    rk.Close();
                }
            }
            catch (Exception)
            {
            }
        }       
    }
}
