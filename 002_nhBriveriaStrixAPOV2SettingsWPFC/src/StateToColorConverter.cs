/*
 * Maps a TextBoxValueState to a brush for WPF bindings: Default gives LimeGreen, Valid gives Green
 * and any other state gives Red, while a value that is not a state throws
 * InvalidOperationException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;

namespace ZaldeNix
{
  public class StateToColorConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (!(value is TextBoxValueState))
      {
        throw new InvalidOperationException("The target must be a TextBoxValueState");
      }

      TextBoxValueState state = (TextBoxValueState)value;

      if (state == TextBoxValueState.ValueState_Default)
      {
        return Brushes.LimeGreen;
      }
      if (state == TextBoxValueState.ValueState_Valid)
      {
        return Brushes.Green;
      }

      return Brushes.Red;
    }

    /// <summary>
    /// Conversion is one-way only: turning a brush back into a state always throws
    /// NotSupportedException.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
