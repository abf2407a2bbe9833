/*
 * Keeps one SelectedColor dependency property in sync with the parts found in the control
 * template: a saturation-value plane, a hue line, four channel sliders, a hex text box and a
 * preview rectangle. Applying the template unhooks any earlier parts and then hooks the new ones.
 * Slider and plane events write SelectedColor. Every change to SelectedColor, from any source,
 * goes through ReflectSelectedColor, which pushes the color back into the plane and sliders. Three
 * bool fields stop that echo from re-entering the handlers or resetting the control the user is
 * moving. While IsAlphaEnabled is false, coercion forces alpha to 255.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using vsmPanel.Lib.Drawing;
namespace vsmPanel.Lib.Controls.Wpf.ColorPicker
{
	[TemplatePart(Name = "PART_ColorSVPlane", Type = typeof(ColorSVPlane))]
	[TemplatePart(Name = "PART_ColorHueLine", Type = typeof(ColorHueLine))]
	[TemplatePart(Name = "PART_RedChannel", Type = typeof(FlatSlider))]
	[TemplatePart(Name = "PART_GreenChannel", Type = typeof(FlatSlider))]
	[TemplatePart(Name = "PART_BlueChannel", Type = typeof(FlatSlider))]
	[TemplatePart(Name = "PART_AlphaChannel", Type = typeof(FlatSlider))]
	[TemplatePart(Name = "PART_HexPresentation", Type = typeof(TextBox))]
	[TemplatePart(Name = "PART_CurrentColor", Type = typeof(System.Windows.Shapes.Rectangle))]
	public class ColorPicker : Control
	{
		private ColorSVPlane _svPlane;
		private ColorHueLine _hueLine;
		private FlatSlider _redText;
		private FlatSlider _greenText;
		private FlatSlider _blueText;
		private FlatSlider _alphaText;
		private TextBox _hex;
		private System.Windows.Shapes.Rectangle _currentColorRect;

		/// <summary>
		/// While false, ReflectSelectedColor leaves the hue line and plane alone, so a change that
		/// came from the plane is not written back onto it after the conversion to RGB and back.
		/// </summary>
		private bool _reflectHsv = true;
		/// <summary>
		/// While false, ReflectSelectedColor leaves the four sliders alone, so the slider being
		/// dragged keeps its own value.
		/// </summary>
		private bool _reflectArgb = true;
		/// <summary>
		/// Cleared while ReflectSelectedColor sets part values, so the change events those sets
		/// raise do not write SelectedColor again.
		/// </summary>
		private bool _updateSelectedColor = true;

		public static readonly DependencyProperty SelectedColorProperty;
		public static readonly DependencyProperty IsExpandedProperty;
		public static readonly DependencyProperty IsAlphaEnabledProperty;

		static ColorPicker()
		{
			// Values pass through CoerceSelectedColorProperty before they are stored, and every
			// stored change reaches ReflectSelectedColor.
			SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
				new UIPropertyMetadata(Colors.Black, SelectedColorPropertyChanged, CoerceSelectedColorProperty));
			IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ColorPicker),
				new UIPropertyMetadata(false));
			// Toggling IsAlphaEnabled re-runs coercion on the stored base value, so a translucent
			// color turns opaque at once, and turning alpha back on brings the original alpha
			// back.
			IsAlphaEnabledProperty = DependencyProperty.Register("IsAlphaEnabled", typeof(bool), typeof(ColorPicker),
				new UIPropertyMetadata(true, (obj, e) => ((ColorPicker)obj).CoerceValue(SelectedColorProperty)));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
		}

		public Color SelectedColor
		{
			get { return (Color)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}
		private static void SelectedColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			((ColorPicker)obj).ReflectSelectedColor();
		}
		/// <summary>
		/// Only alpha is touched: with alpha disabled, (128, 10, 20, 30) becomes (255, 10, 20, 30).
		/// </summary>
		private static object CoerceSelectedColorProperty(DependencyObject obj, object value)
		{
			ColorPicker cp = (ColorPicker)obj;
			Color color = (Color)value;
			if (!cp.IsAlphaEnabled)
			{
				color = Color.FromArgb(255, color.R, color.G, color.B);
			}
			return color;
		}
		public bool IsExpanded
		{
			get { return (bool)GetValue(IsExpandedProperty); }
			set { SetValue(IsExpandedProperty, value); }
		}
		public bool IsAlphaEnabled
		{
			get { return (bool)GetValue(IsAlphaEnabledProperty); }
			set { SetValue(IsAlphaEnabledProperty, value); }
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			AttachVisualTree();
		}

		/// <summary>
		/// Removes the handlers from the previous template's parts so they stop calling into this
		/// control, then drops all part references; the hue line and the preview rectangle had no
		/// handlers to remove.
		/// </summary>
		private void DetachVisualTree()
		{
			if (_svPlane != null)
			{
				_svPlane.SelectionChanged -= svPlane_SelectionChanged;
			}
			if (_redText != null)
			{
				_redText.ValueChanged -= redText_ValueChanged;
			}
			if (_greenText != null)
			{
				_greenText.ValueChanged -= greenText_ValueChanged;
			}
			if (_blueText != null)
			{
				_blueText.ValueChanged -= blueText_ValueChanged;
			}
			if (_alphaText != null)
			{
				_alphaText.ValueChanged -= alphaText_ValueChanged;
			}
			if (_hex != null)
			{
				_hex.PreviewKeyDown -= hex_PreviewKeyDown;
			}

			_svPlane = null;
			_hueLine = null;
			_redText = null;
			_greenText = null;
			_blueText = null;
			_alphaText = null;
			_hex = null;
			_currentColorRect = null;
		}

		/// <summary>
		/// Every part is optional: a missing or differently typed part comes back null from the as
		/// cast, and its wiring is skipped.
		/// </summary>
		private void AttachVisualTree()
		{
			DetachVisualTree();

			_svPlane = GetTemplateChild("PART_ColorSVPlane") as ColorSVPlane;
			_hueLine = GetTemplateChild("PART_ColorHueLine") as ColorHueLine;

			_redText = GetTemplateChild("PART_RedChannel") as FlatSlider;
			_greenText = GetTemplateChild("PART_GreenChannel") as FlatSlider;
			_blueText = GetTemplateChild("PART_BlueChannel") as FlatSlider;
			_alphaText = GetTemplateChild("PART_AlphaChannel") as FlatSlider;
			_hex = GetTemplateChild("PART_HexPresentation") as TextBox;
			_currentColorRect = GetTemplateChild("PART_CurrentColor") as System.Windows.Shapes.Rectangle;

			if (_svPlane != null)
			{
				_svPlane.SelectionChanged += svPlane_SelectionChanged;
				if (_hueLine != null)
				{
					// The plane's Hue follows the hue line through a binding, not an event. The
					// plane then raises SelectionChanged, which svPlane_SelectionChanged turns
					// into a new SelectedColor. The binding exists only when both parts are
					// present.
					Binding bd = new Binding("Hue")
					{
						Source = _hueLine
					};
					_svPlane.SetBinding(ColorSVPlane.HueProperty, bd);
				}
			}

			if (_redText != null)
			{
				_redText.ValueChanged += redText_ValueChanged;
			}
			if (_greenText != null)
			{
				_greenText.ValueChanged += greenText_ValueChanged;
			}
			if (_blueText != null)
			{
				_blueText.ValueChanged += blueText_ValueChanged;
			}
			if (_alphaText != null)
			{
				_alphaText.ValueChanged += alphaText_ValueChanged;
				// The alpha slider works in percent, 0 to 100, and ReflectSelectedColor and
				// alphaText_ValueChanged convert between that and the 0 to 255 byte.
				_alphaText.FormatString = "{0}%";
				_alphaText.Maximum = 100;
			}
			if (_hex != null)
			{
				// Two-way with a TemplatedParent source, so text typed into the box is converted
				// back into this control's SelectedColor. By default a TextBox pushes Text to its
				// source when it loses focus.
				Binding bd = new Binding("SelectedColor")
				{
					RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
					Converter = new ColorToStringConverter(),
					Mode = BindingMode.TwoWay
				};
				_hex.SetBinding(TextBox.TextProperty, bd);
				_hex.PreviewKeyDown += hex_PreviewKeyDown;
			}
			if (_currentColorRect != null)
			{
				Binding bd = new Binding("SelectedColor")
				{
					RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
					Converter = new ColorToSolidBrushConverter()
				};
				_currentColorRect.SetBinding(System.Windows.Shapes.Rectangle.FillProperty, bd);
			}

			// Pushes the current color into the freshly found parts, which otherwise show their
			// own defaults.
			ReflectSelectedColor();
		}

		/// <summary>
		/// Catch Enter(Line Break) Key
		/// </summary>
		private void hex_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Moving focus on Enter makes the box lose focus, which commits the typed hex text
			// through the two-way binding. Handled keeps the key from going further, and other
			// keys pass through.
			if (e.Key == Key.Return)
			{
				MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
				e.Handled = true;
			}
		}

		private void ReflectSelectedColor()
		{
			vsmPanel.Lib.Drawing.ColorArgb argb = SelectedColor.ToArgb();

			// Kept false until every part is set, including the hue line whose binding changes the
			// plane's Hue and raises SelectionChanged, so none of these writes comes back into
			// SelectedColor.
			_updateSelectedColor = false;
			if (_reflectHsv)
			{
				vsmPanel.Lib.Drawing.ColorHsv hsv = vsmPanel.Lib.Drawing.ColorHsv.FromRgb(argb);
				if (_hueLine != null)
				{
					_hueLine.Hue = hsv.Hue;
				}
				if (_svPlane != null)
				{
					_svPlane.Saturation = hsv.Saturation;
					_svPlane.Value = hsv.Value;
				}
			}

			if (_reflectArgb)
			{
				if (_alphaText != null)
				{
					// Byte to percent: alpha 128 gives 128 * 100 / 255 = 50.2, which rounds to 50.
					_alphaText.Value = Math.Round(argb.A * 100.0 / 255.0);
				}
				if (_redText != null)
				{
					_redText.Value = argb.R;
				}
				if (_greenText != null)
				{
					_greenText.Value = argb.G;
				}
				if (_blueText != null)
				{
					_blueText.Value = argb.B;
				}
			}
			_updateSelectedColor = true;
		}

		private void alphaText_ValueChanged(object sender, FlatSlider.ValueChangedRoutedEventArgs e)
		{
			Color current = SelectedColor;
			if (_updateSelectedColor)
			{
				// Both flags are cleared so neither the sliders nor the plane are reset while
				// alpha is dragged.
				_reflectArgb = false;
				_reflectHsv = false;
				// Percent to byte: 50 gives 127.5, which Math.Round rounds to even, 128, so the
				// example from ReflectSelectedColor comes back unchanged.
				double a = Math.Round(e.NewValue * 255.0 / 100.0);
				SelectedColor = Color.FromArgb((byte)a, current.R, current.G, current.B);
				_reflectArgb = true;
				_reflectHsv = true;
			}
		}
		private void redText_ValueChanged(object sender, FlatSlider.ValueChangedRoutedEventArgs e)
		{
			Color current = SelectedColor;
			if (_updateSelectedColor)
			{
				// Only the ARGB side is held back, so the plane and hue line still move to the new
				// RGB. The byte cast drops any fraction, so 200.7 becomes 200.
				_reflectArgb = false;
				SelectedColor = Color.FromArgb(current.A, (byte)e.NewValue, current.G, current.B);
				_reflectArgb = true;
			}
		}
		private void greenText_ValueChanged(object sender, FlatSlider.ValueChangedRoutedEventArgs e)
		{
			Color current = SelectedColor;
			if (_updateSelectedColor)
			{
				_reflectArgb = false;
				SelectedColor = Color.FromArgb(current.A, current.R, (byte)e.NewValue, current.B);
				_reflectArgb = true;
			}
		}
		private void blueText_ValueChanged(object sender, FlatSlider.ValueChangedRoutedEventArgs e)
		{
			Color current = SelectedColor;
			if (_updateSelectedColor)
			{
				_reflectArgb = false;
				SelectedColor = Color.FromArgb(current.A, current.R, current.G, (byte)e.NewValue);
				_reflectArgb = true;
			}
		}
		/// <summary>
		/// Also runs when the hue line moves, because the plane raises SelectionChanged on a Hue
		/// change as well.
		/// </summary>
		private void svPlane_SelectionChanged(object sender, ColorSVPlane.SelectionChangedRoutedEventArgs e)
		{
			Color current = vsmPanel.Lib.Drawing.ColorHsv.FromHsv(e.Hue, e.Saturation, e.Value).ToColor();
			Color srccolor = SelectedColor;
			if (_updateSelectedColor)
			{
				_reflectHsv = false;
				// The plane carries no alpha, so the current alpha is kept; only _reflectHsv is
				// cleared, so the sliders follow while the plane keeps its exact position.
				SelectedColor = Color.FromArgb(srccolor.A, current.R, current.G, current.B);
				_reflectHsv = true;
			}
		}
	}
}
