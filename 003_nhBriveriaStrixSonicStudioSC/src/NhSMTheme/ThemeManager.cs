/*
 * Loads a named theme by merging its XAML resource dictionary into a dictionary the caller
 * supplies. LoadTheme builds the relative path Themes/<name>/Theme.xaml and passes it to
 * LoadResources. LoadResources turns that path into a pack URI inside the executing assembly and
 * appends the loaded dictionary to MergedDictionaries. Any failure while loading is rethrown as
 * ThemeNotFoundException, with the original error as its inner exception.
 */
using System;
using System.Reflection;
using System.Windows;
using Microsoft.Win32;
using System.Resources;

namespace NhSMTheme
{
    /// <summary>
    /// Thrown by LoadTheme; InnerException carries the error that stopped the XAML from loading.
    /// </summary>
    public class ThemeNotFoundException : Exception
    {
        //Empty constructors to satisfy compiler
        #region
        public ThemeNotFoundException()
        {
        }
        public ThemeNotFoundException(string message)
            : base(message)
        {
        }

        public ThemeNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }
        #endregion
    }

    internal static class ThemeManager
    {

        public static bool LoadTheme(ResourceDictionary resources, string themeName)
        {
            try
            {
                //Load new theme
                LoadResources(resources, "Themes/" + themeName + "/Theme.xaml");

                // This is the only return, and failures leave through the catch, so callers never
                // receive false.
                return true; //Theme change successful

            }
            catch (Exception exception)
            {
                //Theme not found in manifest, throw an exception
                throw new ThemeNotFoundException("Theme " + themeName + " not found", exception);
            }
            
        }

        private static void LoadResources(ResourceDictionary resources, string xamlResourceFile)
        {
            ResourceDictionary resourceDictionary = new ResourceDictionary();
            string shortMane = Assembly.GetExecutingAssembly().GetName().Name; 
            string str = "pack://application:,,,/" + shortMane + ";component/" + xamlResourceFile; 
            // Setting Source loads the XAML at once, so a missing resource throws here, before
            // anything has been added to resources.
            resourceDictionary.Source = new Uri(str);
            // Each call appends another dictionary and removes none, and in WPF later merged
            // dictionaries win on key lookups.
            resources.MergedDictionaries.Add(resourceDictionary);
        }
    }
}
