/*
 * Looks up application resources by key and casts them to string, DrawingBrush or Style.
 * FindResource searches only application-level and system resources. A missing key or a value of
 * the wrong type is caught, giving "" or null instead of an exception.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.XPath;

namespace UISonicStudioSC
{
    class Util
    {
        #region resource elements functions
        public static string GetResourceString(string AResName)
        {
            String lResString = ""; 
            try
            {
                // A missing key makes FindResource throw; the catch below leaves lResString as "".
                lResString = (string)Application.Current.FindResource(AResName);
            }
            catch {}
            return lResString;
        }

        public static DrawingBrush GetResourceBrush(string AResName)
        {
            DrawingBrush lResBrush = null;
            
            try
            {
                // A null brush returned from here leaves a button's DeviceIcon with no background
                // in SpeakerHeadphoneSwitch.
                lResBrush = (DrawingBrush)Application.Current.FindResource(AResName);
            }
            catch {}
            return lResBrush;
        }

        public static Style GetResourceStyle(string AResName)
        {
            Style lResStyle = null;
            try
            {
                lResStyle = (Style)Application.Current.FindResource(AResName);
            }
            catch { }
            return lResStyle;
        }

        #endregion
    }
}
