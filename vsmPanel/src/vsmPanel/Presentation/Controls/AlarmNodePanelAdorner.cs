/*
 * Draws status marks over each child of a panel whose data context is an alarm node. Nuisance
 * alarms get an italic "N" disc. Alarms being processed get a check badge when acknowledged, plus
 * an optional name label at the bottom right of the child's layout slot. The host must call
 * NotifyChildrenChanged as children come and go; that hooks each node's PropertyChanged, so any
 * change calls InvalidateVisual and a fresh OnRender pass follows. The IsUserInfoVisible setter
 * also repaints, switching the name labels on or off.
 */
using System.Linq;
using System.Windows.Documents;
using vsmPanel.Lib.Extensions;

namespace vsmPanel.Presentation.Controls
{
	class AlarmNodePanelAdorner : Adorner
	{
		public AlarmNodePanelAdorner(System.Windows.Controls.Panel adornedElement) : base(adornedElement)
		{
			this._panel = adornedElement;
		}

		public bool IsUserInfoVisible
		{
			get
			{
				return this._isUserInfoVisible;
			}
			set
			{
				this._isUserInfoVisible = value;
				this.InvalidateVisual();
			}
		}

		/// <summary>
		/// Either argument may be null, so one call can report an add, a remove or both. Removing
		/// with a new delegate still detaches the earlier handler, because delegate equality
		/// compares target and method. A child that was never passed here as added is never
		/// subscribed, so its changes do not trigger a repaint.
		/// </summary>
		public void NotifyChildrenChanged(System.Windows.FrameworkElement childAdded, System.Windows.FrameworkElement childRemoved)
		{
			if (childAdded != null)
			{
				vsmPanel.Data.AlarmBinding.AlarmNode alarmNode = childAdded.DataContext as vsmPanel.Data.AlarmBinding.AlarmNode;
				if (alarmNode != null)
				{
					alarmNode.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.alarmNode_PropertyChanged);
				}
			}
			if (childRemoved != null)
			{
				vsmPanel.Data.AlarmBinding.AlarmNode alarmNode2 = childRemoved.DataContext as vsmPanel.Data.AlarmBinding.AlarmNode;
				if (alarmNode2 != null)
				{
					alarmNode2.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.alarmNode_PropertyChanged);
				}
			}
		}

		protected override void OnRender(System.Windows.Media.DrawingContext dc)
		{
			System.Windows.Media.Pen pen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 1.0);
			System.Windows.Media.SolidColorBrush solidColorBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(192, byte.MaxValue, byte.MaxValue, byte.MaxValue));
			System.Windows.Media.Pen pen2 = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(byte.MaxValue, 0, 84, 0)), 2.0);
			System.Windows.Media.SolidColorBrush solidColorBrush2 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(byte.MaxValue, 0, 200, 0));
			System.Windows.Media.SolidColorBrush solidColorBrush3 = System.Windows.Media.Brushes.Black;
			System.Windows.Media.SolidColorBrush solidColorBrush4 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(216, byte.MaxValue, byte.MaxValue, byte.MaxValue));
			System.Windows.Media.Pen pen3 = new System.Windows.Media.Pen(solidColorBrush3, 1.0);
			// Freezing makes these brushes and pens immutable, so the render data holds them
			// without change tracking; all of them are rebuilt on every render pass.
			pen.Freeze();
			solidColorBrush.Freeze();
			pen2.Freeze();
			solidColorBrush2.Freeze();
			solidColorBrush3.Freeze();
			solidColorBrush4.Freeze();
			pen3.Freeze();
			// The main typeface comes from the inherited text properties on the adorner. The
			// italic one keeps family and stretch but forces italic style at normal weight for the
			// nuisance letter.
			System.Windows.Media.Typeface typeface = new System.Windows.Media.Typeface(System.Windows.Documents.TextElement.GetFontFamily(this), System.Windows.Documents.TextElement.GetFontStyle(this), System.Windows.Documents.TextElement.GetFontWeight(this), System.Windows.Documents.TextElement.GetFontStretch(this));
			System.Windows.Media.Typeface italicTypeface = new System.Windows.Media.Typeface(System.Windows.Documents.TextElement.GetFontFamily(this), System.Windows.FontStyles.Italic, System.Windows.FontWeights.Normal, System.Windows.Documents.TextElement.GetFontStretch(this));
			// Cast throws if any child is not a FrameworkElement; children whose data context is
			// not an AlarmNode are skipped below.
			foreach (System.Windows.FrameworkElement child in this._panel.Children.Cast<System.Windows.FrameworkElement>())
			{
				// The layout slot is the area the panel gave the child, in the panel's
				// coordinates, which the adorner draws in.
				System.Windows.Rect layoutSlot = System.Windows.Controls.Primitives.LayoutInformation.GetLayoutSlot(child);
				vsmPanel.Data.AlarmBinding.AlarmNode alarmNode = child.DataContext as vsmPanel.Data.AlarmBinding.AlarmNode;
				if (alarmNode != null)
				{
					if (alarmNode.Alarm != null && alarmNode.Alarm.IsNuisance)
					{
						// The disc has radius 8 and is centred 7 in from the top right corner, so
						// it pokes 1 unit past the slot edge. The "N" is centred on it by
						// subtracting half its measured size.
						System.Windows.Point point = new System.Windows.Point(layoutSlot.Right - 7.0, layoutSlot.Top + 7.0);
						dc.DrawEllipse(solidColorBrush, pen, point, 8.0, 8.0);
						System.Windows.Media.FormattedText formattedText = new System.Windows.Media.FormattedText("N", System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, italicTypeface, 10.0, solidColorBrush3, System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip);
						dc.DrawText(formattedText, new System.Windows.Point(point.X - formattedText.Width / 2.0, point.Y - formattedText.Height / 2.0));
					}
					// An alarm in process gets the corner badge and label; every
					// other state draws only the nuisance marker, if any.
					if (alarmNode.State == vsmPanel.Data.AlarmState.Processing)
					{
						string text = null;
						if (alarmNode.IsAcknowledged)
						{
							// This badge is drawn after the nuisance disc and is larger (radius
							// 10, centred 6 in), so on an acknowledged nuisance alarm it covers
							// that disc.
							System.Windows.Point badgeCenter = new System.Windows.Point(layoutSlot.Right - 6.0, layoutSlot.Top + 6.0);
							dc.DrawEllipse(solidColorBrush, pen, badgeCenter, 10.0, 10.0);
							System.Windows.Media.Geometry geometry = System.Windows.Media.Geometry.Parse("F1 M 2.66667,61.7507C 2.14816,68.3965 11.7778,117.688 35.1111,102.355C 58.4444,87.0214 95.4815,7.06317 96,0.417419C 96.5185,-6.22833 60.5185,60.4383 37.1852,75.7716C 13.8519,91.1049 3.18519,55.1049 2.66667,61.7507 Z ");
							double checkMarkSize = 14.0;
							// The path is about 120 units tall, so it is scaled by roughly 14/120
							// to fit a 14-unit box. Scale comes before translate, so the offset
							// stays in screen units and the box is centred on badgeCenter.
							double scale = checkMarkSize / geometry.Bounds.Height;
							System.Windows.Media.ScaleTransform scaleTransform = new System.Windows.Media.ScaleTransform(scale, scale);
							System.Windows.Media.TranslateTransform translateTransform = new System.Windows.Media.TranslateTransform(badgeCenter.X - checkMarkSize / 2.0, badgeCenter.Y - checkMarkSize / 2.0);
							System.Windows.Media.TransformGroup transformGroup = new System.Windows.Media.TransformGroup();
							transformGroup.Children.Add(scaleTransform);
							transformGroup.Children.Add(translateTransform);
							dc.PushTransform(transformGroup);
							dc.DrawGeometry(solidColorBrush2, pen2, geometry);
							dc.Pop();
							// Acknowledged alarms are labelled with the acknowledging user;
							// unacknowledged ones with the processing user or, when that is null,
							// the localized processing status text.
							text = alarmNode.Report.AcknowledgedBy;
						}
						else
						{
							text = (alarmNode.Report.ProcessedBy ?? vsmPanel.Properties.Resources.AlarmStatusProcessing);
						}
						if (this.IsUserInfoVisible && text.IsVisible())
						{
							System.Windows.Media.FormattedText labelText = new System.Windows.Media.FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, typeface, 10.0, solidColorBrush3, System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip);
							// The label's right edge lands 7 past the slot: slot Right 100 and
							// text width 40 give X = 67, so the text ends at 107. Its bottom lines
							// up with the slot bottom.
							System.Windows.Point labelOrigin = new System.Windows.Point(layoutSlot.Right - (labelText.Width - 7.0), layoutSlot.Bottom - labelText.Height);
							System.Windows.Rect rect = new System.Windows.Rect(labelOrigin.X, labelOrigin.Y, labelText.Width, labelText.Height);
							// Guidelines half a pixel off the rect edges snap the 1-unit border to
							// whole device pixels so it stays sharp; the Pop below removes them
							// after the text is drawn.
							dc.PushGuidelineSet(new System.Windows.Media.GuidelineSet(new double[]
							{
								rect.Left + 0.5,
								rect.Right + 0.5
							}, new double[]
							{
								rect.Top + 0.5,
								rect.Bottom + 0.5
							}));
							// The box is inflated by 2 across and 1 down so the mostly opaque
							// white background pads the text.
							dc.DrawRectangle(solidColorBrush4, pen3, System.Windows.Rect.Inflate(rect, 2.0, 1.0));
							dc.DrawText(labelText, labelOrigin);
							dc.Pop();
						}
					}
				}
			}
		}

		/// <summary>
		/// Any property change on any subscribed node repaints the whole adorner, not just that
		/// node's marks.
		/// </summary>
		void alarmNode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			this.InvalidateVisual();
		}

		System.Windows.Controls.Panel _panel;
		bool _isUserInfoVisible;
	}
}
