/*
 * Loads the fixed theme into the given dictionary. After a failure it prints the message and tries
 * once more, so a second ThemeNotFoundException escapes to the caller.
 */
using System;
using System.Windows;

namespace UISonicStudioSC
{
	class ThemeLoader
	{
        public static void LoadAssociatedTheme(ResourceDictionary control)
        {
            try
            {
                NhSMTheme.ThemeManager.LoadTheme(control, "BriveriaStrixTheme");
            }
            catch (Exception e)
            {		
				Console.WriteLine(e.Message);
                NhSMTheme.ThemeManager.LoadTheme(control, "BriveriaStrixTheme");
            }			
        }
    }
}
