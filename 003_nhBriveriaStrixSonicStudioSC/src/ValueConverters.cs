/*
 * Two one-way WPF converters from bool to Visibility, the second one inverted. False, or true in
 * the inverted converter, gives Hidden, not Collapsed, so the element keeps its layout space. A
 * non-bool value converts to null, and ConvertBack always returns null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace UISonicStudioSC
{
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public sealed class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Example: true gives Visible and false gives Hidden; a null or string value gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Boolean))
                return null;
            return (bool)value ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public sealed class OppositeBoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Example: true gives Hidden and false gives Visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Boolean))
                return null;
            return (bool)value ? Visibility.Hidden : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
