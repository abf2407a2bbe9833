/*
 * Extends FlatSlider with two dependency properties: Color, which defaults to black, and
 * ColorChannel, which defaults to Red. The static constructor points the default style key at this
 * type, so a theme style keyed on ColorChannelTextBox is applied instead of the FlatSlider style.
 */
using System.Windows;
using System.Windows.Media;

namespace vsmPanel.Lib.Controls.Wpf.ColorPicker
{
	/// <summary>
	/// Represents a WPF TextBox control that also allows its value to be changed by "scrubbing".
	/// </summary>
	public class ColorChannelTextBox : FlatSlider
	{
		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color),
			typeof(ColorChannelTextBox), new UIPropertyMetadata(Colors.Black));

		public static readonly DependencyProperty ColorChannelProperty = DependencyProperty.Register(
			"ColorChannel", typeof(ColorChannel), typeof(ColorChannelTextBox), new UIPropertyMetadata(ColorChannel.Red));
		
		static ColorChannelTextBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorChannelTextBox), new FrameworkPropertyMetadata(typeof(ColorChannelTextBox)));
		}

		public Color Color
		{
			get => (Color)GetValue(ColorProperty);
			set => SetValue(ColorProperty, value);
		}

		public ColorChannel ColorChannel
		{
			get { return (ColorChannel)GetValue(ColorChannelProperty); }
			set { SetValue(ColorChannelProperty, value); }
		}
	}
}
