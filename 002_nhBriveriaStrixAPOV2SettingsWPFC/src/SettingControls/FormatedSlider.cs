/*
 * Reformats the numeric text of the slider's built-in drag tooltip with a composite format string.
 * After the base Slider updates that tooltip on drag start and on each drag delta, the text is
 * rewritten through AutoToolTipFormat, and the tooltip is reached by reflection on Slider's
 * private "_autoToolTip" field.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZaldeNix {
	public class FormatedSlider : Slider
	{
		public static readonly DependencyProperty AutoToolTipFormatProperty =
			DependencyProperty.Register("AutoToolTipFormat", typeof(string), typeof(FormatedSlider), new UIPropertyMetadata(""));

		/// <summary>
		/// Composite format with placeholder {0}; the default empty string leaves the base tooltip
		/// text as it is.
		/// </summary>
		public string AutoToolTipFormat
		{
			get { return (string)GetValue(AutoToolTipFormatProperty); }
			set { SetValue(AutoToolTipFormatProperty, value); }
		}

		private ToolTip _autoToolTip;

		protected override void OnThumbDragStarted(DragStartedEventArgs e)
		{
			base.OnThumbDragStarted(e);

			FormatAutoToolTipContent();
		}

		protected override void OnThumbDragDelta(DragDeltaEventArgs e)
		{
			base.OnThumbDragDelta(e);

			FormatAutoToolTipContent();
		}

		/// <summary>
		/// The base handler runs first, so the tooltip already holds the value text. Example:
		/// format "{0:0.0} dB" with content "3" parses to 3.0 and shows "3.0 dB"; text that doesn't
		/// parse is inserted unchanged.
		/// </summary>
		private void FormatAutoToolTipContent()
		{
			if (!string.IsNullOrEmpty(AutoToolTipFormat))
			{
				var val = 0.0;
				if (double.TryParse((string)AutoToolTip.Content, out val))
				{
					AutoToolTip.Content = string.Format(AutoToolTipFormat, val);
				}
				else
				{
					AutoToolTip.Content = string.Format(AutoToolTipFormat, AutoToolTip.Content);
				}
			}
		}


		/// <summary>
		/// Only a non-null result is cached, so the reflection lookup is repeated until Slider has
		/// created its tooltip.
		/// </summary>
		ToolTip AutoToolTip
		{
			get
			{
				if (_autoToolTip == null)
				{
					var autoToolTipField = typeof(Slider).GetField("_autoToolTip", BindingFlags.NonPublic | BindingFlags.Instance);
					_autoToolTip = autoToolTipField.GetValue(this) as ToolTip;
				}
				return _autoToolTip;
			}
		}
	}
}
