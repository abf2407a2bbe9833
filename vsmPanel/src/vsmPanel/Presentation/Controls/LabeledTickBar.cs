/*
 * Draws a slider tick bar whose ticks carry text labels. It shares the Labels, MinimumLabel and
 * MaximumLabel properties with LabeledSlider through AddOwner, and a change to any of them
 * invalidates both measure and render. MeasureOverride sizes the bar to fit its labels: for
 * vertical placements, the widest label plus 5; for horizontal ones, one text line tall. OnRender
 * maps values to pixels along the track and draws end ticks, inner ticks, non-overlapping labels
 * and selection markers, then records pixel-snapping guidelines. Both passes get label text from
 * GetLabelAt and turn it into FormattedText through GetFormattedLabel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using vsmPanel.Lib.Extensions;

namespace vsmPanel.Presentation.Controls
{
	/// <summary>
	/// OnRender does not call the base implementation, so every tick, label and marker shown is
	/// drawn by this class; only the base measure result is reused.
	/// </summary>
	public class LabeledTickBar : TickBar
	{
		public IList<string>? Labels
		{
			get => (IList<string>?)GetValue(LabelsProperty);
			set => SetValue(LabelsProperty, value);
		}

		/// <summary>
		/// Registers this type as an extra owner of LabeledSlider's property, with its own
		/// metadata, default null and a change callback.
		/// </summary>
		public static readonly DependencyProperty LabelsProperty =
			LabeledSlider.LabelsProperty.AddOwner(typeof(LabeledTickBar),
				new FrameworkPropertyMetadata(null,
					FrameworkPropertyMetadataOptions.AffectsMeasure |
					FrameworkPropertyMetadataOptions.AffectsRender,
					LabelsPropertyChanged));

		/// <summary>
		/// The same callback shape is used for all three label properties, forcing a new measure
		/// (label width may change) and a redraw.
		/// </summary>
		private static void LabelsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var tickBar = (LabeledTickBar)obj;
			tickBar.InvalidateMeasure();
			tickBar.InvalidateVisual();
		}

		public string? MinimumLabel
		{
			get => (string?)GetValue(MinimumLabelProperty);
			set => SetValue(MinimumLabelProperty, value);
		}

		public static readonly DependencyProperty MinimumLabelProperty =
			LabeledSlider.MinimumLabelProperty.AddOwner(typeof(LabeledTickBar),
				new FrameworkPropertyMetadata(null,
					FrameworkPropertyMetadataOptions.AffectsMeasure |
					FrameworkPropertyMetadataOptions.AffectsRender,
					MinimumLabelPropertyChanged));

		private static void MinimumLabelPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var tickBar = (LabeledTickBar)obj;
			tickBar.InvalidateMeasure();
			tickBar.InvalidateVisual();
		}

		public string? MaximumLabel
		{
			get => (string?)GetValue(MaximumLabelProperty);
			set => SetValue(MaximumLabelProperty, value);
		}

		public static readonly DependencyProperty MaximumLabelProperty =
			LabeledSlider.MaximumLabelProperty.AddOwner(typeof(LabeledTickBar),
				new FrameworkPropertyMetadata(null,
					FrameworkPropertyMetadataOptions.AffectsMeasure |
					FrameworkPropertyMetadataOptions.AffectsRender,
					MaximumLabelPropertyChanged));

		private static void MaximumLabelPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var tickBar = (LabeledTickBar)obj;
			tickBar.InvalidateMeasure();
			tickBar.InvalidateVisual();
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			var size = base.MeasureOverride(availableSize);
			var formattedLabelTypeface =
				new Typeface(TextElement.GetFontFamily(this),
					TextElement.GetFontStyle(this), TextElement.GetFontWeight(this),
					TextElement.GetFontStretch(this));

			// Vertical bars put labels beside the ticks, so the width must fit the widest label
			// while the height comes from the base measure.
			if (Placement is TickBarPlacement.Left or TickBarPlacement.Right)
			{
				var widestLabelWidth = 0.0;

				// widest label if Labels has been defined, other min/max/zero
				if (Labels != null && Labels.Any())
					foreach (var label in Labels)
					{
						var formattedText = GetFormattedLabel(label, formattedLabelTypeface);
						widestLabelWidth = Math.Max(widestLabelWidth, formattedText.Width);
					}
				else
					foreach (var val in new[] { Minimum, Maximum, 0 })
					{
						var formattedText = GetFormattedLabelAt(val, formattedLabelTypeface);
						if (formattedText != null)
							widestLabelWidth = Math.Max(widestLabelWidth, formattedText.Width);
					}

				// The extra 5 matches OnRender's offset for Right placement: a 4-pixel end tick
				// plus a 1-pixel gap before the label starts.
				size = new Size(5 + widestLabelWidth, size.Height);
			}
			else
			{
				// Horizontal labels sit below or above the ticks, so one line of text, measured
				// with a sample letter, sets the height.
				var formattedText = GetFormattedLabel("A", formattedLabelTypeface);
				size = new Size(size.Width, formattedText.Height);
			}

			// The result never exceeds the available size in either dimension.
			return new Size(Math.Min(size.Width, availableSize.Width),
				Math.Min(size.Height, availableSize.Height));
		}

		protected override void OnRender(DrawingContext dc)
		{
			var arrangeSize = new Size(ActualWidth, ActualHeight);
			var maxRange = Maximum - Minimum;

			var tickLength = 0.0;
			var scale = 1.0;
			var sign = 1.0;
			var startPoint = new Point(0, 0);
			var endPoint = new Point(0, 0);
			var halfSpace = ReservedSpace * 0.5;

			// A zero range would make the scale below divide by zero, so nothing is drawn.
			if (Utility.AreClose(maxRange, 0))
				return;

			// Each placement insets the track by half of ReservedSpace at both ends and sets scale
			// in pixels per value unit; a placement whose ReservedSpace fills the whole length
			// draws nothing.
			switch (Placement)
			{
				case TickBarPlacement.Left:
					if (!Utility.GreaterThanOrClose(ReservedSpace, arrangeSize.Height))
					{
						arrangeSize.Height -= ReservedSpace;
						tickLength = -4.0;
						startPoint = new Point(arrangeSize.Width, arrangeSize.Height + halfSpace);
						endPoint = new Point(arrangeSize.Width, halfSpace);
						// Vertical scale is negative because values rise upward while y grows
						// downward; for example, height 100, ReservedSpace 10 and range 0..50 give
						// height 90, start y 95, end y 5 and scale -1.8, so value 25 lands at y
						// 50.
						scale = arrangeSize.Height / maxRange * -1;
						sign = -1;
					}
					else
						return;

					break;
				case TickBarPlacement.Top:
					if (!Utility.GreaterThanOrClose(ReservedSpace, arrangeSize.Width))
					{
						arrangeSize.Width -= ReservedSpace;
						tickLength = -4.0;

						// Top ticks hang upward from the bottom edge (negative length); Bottom
						// ticks hang downward from the top edge.
						startPoint = new Point(halfSpace, arrangeSize.Height);
						endPoint = new Point(halfSpace + arrangeSize.Width, arrangeSize.Height);
						scale = arrangeSize.Width / maxRange;
						sign = 1;
					}
					else
						return;

					break;
				case TickBarPlacement.Right:
					if (!Utility.GreaterThanOrClose(ReservedSpace, arrangeSize.Height))
					{
						arrangeSize.Height -= ReservedSpace;
						tickLength = 4.0;

						startPoint = new Point(0, arrangeSize.Height + halfSpace);
						endPoint = new Point(0, halfSpace);
						scale = arrangeSize.Height / maxRange * -1;
						sign = -1;
					}
					else
						return;

					break;
				case TickBarPlacement.Bottom:
					if (!Utility.GreaterThanOrClose(ReservedSpace, arrangeSize.Width))
					{
						arrangeSize.Width -= ReservedSpace;
						tickLength = 4.0;

						startPoint = new Point(halfSpace, 0);
						endPoint = new Point(halfSpace + arrangeSize.Width, 0);
						scale = arrangeSize.Width / maxRange;
						sign = 1;
					}
					else
						return;

					break;
			}

			// Inner ticks and selection markers are three quarters of the end-tick length: 3
			// pixels against 4, with the same sign.
			var tickWidth = tickLength * 0.75;

			// Reversing swaps the ends and flips scale and sign, so Minimum maps to the far end
			// and the selection markers still point into the selection.
			if (IsDirectionReversed)
			{
				sign = -sign;
				scale *= -1;
				var temp = startPoint;
				startPoint = endPoint;
				endPoint = temp;
			}

			var formattedLabelTypeface =
				new Typeface(TextElement.GetFontFamily(this),
					TextElement.GetFontStyle(this), TextElement.GetFontWeight(this),
					TextElement.GetFontStretch(this));

			var pen = new Pen(Fill, 1);
			var snapsToDevicePixels = SnapsToDevicePixels;

			// The guideline collections exist only when snapping is on; every later use is guarded
			// by the same flag.
			DoubleCollection xCollection = snapsToDevicePixels ? new DoubleCollection() : null!;

			DoubleCollection yCollection = snapsToDevicePixels ? new DoubleCollection() : null!;

			if (Placement is TickBarPlacement.Left or TickBarPlacement.Right)
			{
				var tickFrequency = TickFrequency;
				var ticks = Ticks;

				if (tickFrequency > 0)
				{
					// This is value units per pixel; for example, range 100 over 50 pixels gives
					// 2, and a TickFrequency of 1 would put two ticks in each pixel, so only
					// Minimum, 0 and Maximum are drawn instead.
					var pixelsPerValue = (Maximum - Minimum) / arrangeSize.Height;

					if (tickFrequency < pixelsPerValue)
						ticks = new DoubleCollection { Minimum, 0, Maximum };
				}

				// End ticks at both track ends are always drawn, independent of Ticks and
				// TickFrequency.
				dc.DrawLine(pen, startPoint, new Point(startPoint.X + tickLength, startPoint.Y));
				dc.DrawLine(pen, new Point(startPoint.X, endPoint.Y), new Point(startPoint.X + tickLength, endPoint.Y));

				if (snapsToDevicePixels)
				{
					xCollection.Add(startPoint.X);
					yCollection.Add(startPoint.Y - 0.5);

					xCollection.Add(startPoint.X + tickLength);
					yCollection.Add(endPoint.Y - 0.5);

					xCollection.Add(startPoint.X + tickWidth);
				}

				if (ticks != null && ticks.Any())
				{
					Rect? previousLabelBounds = null;

					for (var i = 0; i < ticks.Count; i++)
					{
						// Ticks outside Minimum..Maximum are skipped; the bounds themselves are
						// included.
						if (ticks[i] >= Minimum && ticks[i] <= Maximum)
						{
							var y = (ticks[i] - Minimum) * scale + startPoint.Y;

							dc.DrawLine(pen, new Point(startPoint.X, y), new Point(startPoint.X + tickWidth, y));

							var label = GetFormattedLabelAt(ticks[i], formattedLabelTypeface);
							if (label != null)
							{
								// With negative tick length (Left) the label ends 1 pixel left of
								// the tick tip; otherwise it starts 1 pixel right of it. In both
								// cases it is centred vertically on the tick.
								var labelBounds = new Rect(tickLength < 0 ? startPoint.X + tickLength - 1 - label.Width : startPoint.X + tickLength + 1,
									y - label.Height / 2,
									label.Width,
									label.Height);

								// Labels that would spill past the right edge are dropped rather
								// than clipped.
								if (labelBounds.Right <= arrangeSize.Width)
								{
									// Only the last drawn label is checked for overlap, so labels
									// are thinned in tick order and a skipped label never blocks
									// the next one.
									if (previousLabelBounds == null || !labelBounds.IntersectsWith((Rect)previousLabelBounds))
									{
										dc.DrawText(label, labelBounds.Location);

										previousLabelBounds = labelBounds;
									}
								}
							}

							if (snapsToDevicePixels)
								yCollection.Add(y - 0.5);
						}
					}
				}
				else if (tickFrequency > 0)
				{
					var value = Minimum + 0;

					Rect? previousLabelBounds = null;

					// The loop includes d equal to maxRange when steps land on it exactly, so the
					// first and possibly last inner tick coincide with the end ticks.
					for (double d = 0; d <= maxRange; d += tickFrequency)
					{
						var y = d * scale + startPoint.Y;

						dc.DrawLine(pen, new Point(startPoint.X, y), new Point(startPoint.X + tickWidth, y));

						var label = GetFormattedLabelAt(value, formattedLabelTypeface);
						if (label != null)
						{
							var labelBounds = new Rect(tickLength < 0 ? startPoint.X + tickLength - 1 - label.Width : startPoint.X + tickLength + 1,
								y - label.Height / 2,
								label.Width,
								label.Height);

							if (labelBounds.Right <= arrangeSize.Width)
							{
								if (previousLabelBounds == null || !labelBounds.IntersectsWith((Rect)previousLabelBounds))
								{
									dc.DrawText(label, labelBounds.Location);

									previousLabelBounds = labelBounds;
								}
							}
						}

						if (snapsToDevicePixels)
							yCollection.Add(y - 0.5);

						value += TickFrequency;
					}
				}

				// Each selection bound gets a small filled triangle; the start and end triangles
				// extend in opposite directions along the track, toward the inside of the
				// selection.
				if (IsSelectionRangeEnabled)
				{
					var selectionPoint = (SelectionStart - Minimum) * scale + startPoint.Y;
					var p0 = new Point(startPoint.X, selectionPoint);
					var p1 = new Point(startPoint.X + tickWidth, selectionPoint);
					var p2 = new Point(startPoint.X + tickWidth, selectionPoint + Math.Abs(tickWidth) * sign);
					PathSegment[] currentSegments = { new LineSegment(p2, true), new LineSegment(p0, true) };
					var currentGeometry = new PathGeometry(new[]
					{
						new PathFigure(p1, currentSegments, true),
					});
					dc.DrawGeometry(Fill, pen, currentGeometry);

					selectionPoint = (SelectionEnd - Minimum) * scale + startPoint.Y;
					p0 = new Point(startPoint.X, selectionPoint);
					p1 = new Point(startPoint.X + tickWidth, selectionPoint);
					p2 = new Point(startPoint.X + tickWidth, selectionPoint - Math.Abs(tickWidth) * sign);
					currentSegments = [new LineSegment(p2, true), new LineSegment(p0, true)];
					currentGeometry = new PathGeometry(new[]
					{
						new PathFigure(p1, currentSegments, true),
					});
					dc.DrawGeometry(Fill, pen, currentGeometry);
				}
			}
			else
			{
				var tickFrequency = TickFrequency;
				if (tickFrequency > 0)
				{
					var pixelsPerValue = (Maximum - Minimum) / arrangeSize.Width;

					// Raising the step to one value unit per pixel limits the frequency loop to at
					// most about one tick per pixel.
					if (tickFrequency < pixelsPerValue)
						tickFrequency = pixelsPerValue;
				}

				dc.DrawLine(pen, startPoint, new Point(startPoint.X, startPoint.Y + tickLength));
				dc.DrawLine(pen, new Point(endPoint.X, startPoint.Y), new Point(endPoint.X, startPoint.Y + tickLength));

				// Only Bottom placement labels the two ends, centring the Minimum and Maximum text
				// under the start and end ticks.
				if (Placement == TickBarPlacement.Bottom)
				{
					var label = GetFormattedLabelAt(Minimum, formattedLabelTypeface);
					if (label != null)
					{
						dc.DrawText(label,
							new Point(startPoint.X - label.Width / 2,
								startPoint.Y + tickLength + 1));
					}

					label = GetFormattedLabelAt(Maximum, formattedLabelTypeface);
					if (label != null)
					{
						dc.DrawText(label,
							new Point(endPoint.X - label.Width / 2,
								startPoint.Y + tickLength + 1));
					}
				}

				if (snapsToDevicePixels)
				{
					xCollection.Add(startPoint.X - 0.5);
					yCollection.Add(startPoint.Y);

					xCollection.Add(startPoint.X - 0.5);
					yCollection.Add(endPoint.Y + tickLength);

					yCollection.Add(endPoint.Y + tickWidth);
				}

				var ticks = Ticks;

				if (ticks != null && ticks.Any())
				{
					Rect? previousLabelBounds = null;

					for (var i = 0; i < ticks.Count; i++)
					{
						// Only ticks strictly between Minimum and Maximum are drawn here, because
						// the ends already have ticks.
						if (!Utility.LessThanOrClose(ticks[i], Minimum) &&
						    !Utility.GreaterThanOrClose(ticks[i], Maximum))
						{
							// For example, width 210, ReservedSpace 10 and range 0..100 give scale
							// 2 and start x 5, so value 30 lands at x 65.
							var x = (ticks[i] - Minimum) * scale + startPoint.X;

							dc.DrawLine(pen, new Point(x, startPoint.Y), new Point(x, startPoint.Y + tickWidth));

							var label = GetFormattedLabelAt(ticks[i], formattedLabelTypeface);
							if (label != null)
							{
								var labelBounds = new Rect(x - label.Width / 2,
									startPoint.Y + tickLength + 1,
									label.Width,
									label.Height);

								// Horizontal labels have no edge check; they are thinned only
								// against the previous drawn label.
								if (previousLabelBounds == null || !labelBounds.IntersectsWith((Rect)previousLabelBounds))
								{
									dc.DrawText(label, labelBounds.Location);

									previousLabelBounds = labelBounds;
								}
							}

							if (snapsToDevicePixels)
								xCollection.Add(x - 0.5);
						}
					}
				}
				else if (tickFrequency > 0)
				{
					var value = Minimum + TickFrequency;

					Rect? previousLabelBounds = null;

					// Starting at one step and stopping before maxRange keeps these ticks off both
					// ends.
					for (var d = tickFrequency; d < maxRange; d += tickFrequency)
					{
						var x = d * scale + startPoint.X;

						dc.DrawLine(pen, new Point(x, startPoint.Y), new Point(x, startPoint.Y + tickWidth));

						var label = GetFormattedLabelAt(value, formattedLabelTypeface);
						if (label != null)
						{
							var labelBounds = new Rect(x - label.Width / 2,
								startPoint.Y + tickLength + 1,
								label.Width,
								label.Height);

							if (previousLabelBounds == null || !labelBounds.IntersectsWith((Rect)previousLabelBounds))
							{
								dc.DrawText(label, labelBounds.Location);

								previousLabelBounds = labelBounds;
							}
						}

						if (snapsToDevicePixels)
							xCollection.Add(x - 0.5);

						value += TickFrequency;
					}
				}

				if (IsSelectionRangeEnabled)
				{
					var selectionPoint = (SelectionStart - Minimum) * scale + startPoint.X;
					var p0 = new Point(selectionPoint, startPoint.Y);
					var p1 = new Point(selectionPoint, startPoint.Y + tickWidth);
					var p2 = new Point(selectionPoint + Math.Abs(tickWidth) * sign, startPoint.Y + tickWidth);
					PathSegment[] currentSegments = { new LineSegment(p2, true), new LineSegment(p0, true) };
					var currentGeometry = new PathGeometry(new[]
					{
						new PathFigure(p1, currentSegments, true),
					});
					dc.DrawGeometry(Fill, pen, currentGeometry);

					selectionPoint = (SelectionEnd - Minimum) * scale + startPoint.X;
					p0 = new Point(selectionPoint, startPoint.Y);
					p1 = new Point(selectionPoint, startPoint.Y + tickWidth);
					p2 = new Point(selectionPoint - Math.Abs(tickWidth) * sign, startPoint.Y + tickWidth);
					currentSegments = [new LineSegment(p2, true), new LineSegment(p0, true)];
					currentGeometry = new PathGeometry(new[]
					{
						new PathFigure(p1, currentSegments, true),
					});
					dc.DrawGeometry(Fill, pen, currentGeometry);
				}
			}

			// The final guidelines at the full actual size close off the snapping sets before they
			// are assigned.
			if (snapsToDevicePixels)
			{
				xCollection.Add(ActualWidth);
				yCollection.Add(ActualHeight);

				VisualXSnappingGuidelines = xCollection;
				VisualYSnappingGuidelines = yCollection;
			}
		}

		/// <summary>
		/// Resolves the text for a value. An index into Labels comes first; then the Minimum and
		/// Maximum labels or their numbers; then "0" for zero; otherwise null, which means no
		/// label.
		/// </summary>
		private string? GetLabelAt(double value)
		{
			if (Labels != null && Labels.Any())
			{
				// The cast truncates toward zero: 2.7 picks Labels[2], and -0.5 also picks
				// Labels[0]. Values outside the list fall through to the checks below.
				var index = (int)value;

				if (index >= 0 && index < Labels.Count)
					return Labels[index];
			}

			if (Utility.AreClose(value, Minimum))
			{
				// Uses MinimumLabel when it passes the IsVisible extension check; otherwise the
				// number is formatted with double.ToString() in the current culture.
				if (MinimumLabel.IsVisible())
					return MinimumLabel;

				return Minimum.ToString();
			}

			if (Utility.AreClose(value, Maximum))
			{
				if (MaximumLabel.IsVisible())
					return MaximumLabel;

				return Maximum.ToString();
			}

			return Utility.AreClose(value, 0) ? "0" : null;
		}

		/// <summary>
		/// Builds text in the control's font, size, flow direction and Fill brush, scaled for the
		/// current DPI, so measured sizes match what is drawn.
		/// </summary>
		private FormattedText GetFormattedLabel(string label, Typeface typeface)
		{
			return new FormattedText(label,
				System.Globalization.CultureInfo.InvariantCulture,
				FlowDirection, typeface,
				TextElement.GetFontSize(this), Fill,
				VisualTreeHelper.GetDpi(this).PixelsPerDip)
			{
				Trimming = TextTrimming.CharacterEllipsis
			};
		}

		/// <summary>
		/// Returns null when GetLabelAt has no text, which callers treat as "draw no label".
		/// </summary>
		private FormattedText? GetFormattedLabelAt(double value, Typeface typeface)
		{
			var label = GetLabelAt(value);

			return label != null ? GetFormattedLabel(label, typeface) : null;
		}
	}
}
