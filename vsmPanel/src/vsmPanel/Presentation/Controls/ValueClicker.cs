/*
 * Shows a double as a row of clickable cells (a sign cell, one cell per formatted digit and a
 * final reset cell) drawn into a DrawingVisual held by the template child named "visualHost".
 * Clicks on the arrows or bodies change a private pending CurrentValue, clamped to Minimum and
 * Maximum, and each change stops and restarts a 250 ms timer whose tick raises ValueChanged with
 * IsPending true. Setting the Value dependency property raises ValueChanged with IsPending false
 * and replaces the pending value. UpdateCells turns the pending value into Cell records using the
 * format string from CalculateDigitCount. Render draws those cells and stores each cell's drawn
 * rectangle, which GetCellAt then uses for hit testing, so UpdateCells must run before Render.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using vsmPanel.Lib.Controls.Wpf;

namespace vsmPanel.Presentation.Controls;

[TemplatePart(Name = "PART_Content", Type = typeof(ContentControl))]
public class ValueClicker : Control
{
	/// <summary>
	/// Bubbling event, raised from the timer tick with IsPending true and from ValuePropertyChanged
	/// with IsPending false.
	/// </summary>
	public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(ValueChangedRoutedEventHandler), typeof(ValueClicker));

	/// <summary>
	/// Number of zeros after the decimal point in the format string built by CalculateDigitCount.
	/// </summary>
	public static readonly DependencyProperty TrailingDigitCountProperty = DependencyProperty.Register("TrailingDigitCount", typeof(int), typeof(ValueClicker), new FrameworkPropertyMetadata(6, TrailingDigitCountPropertyChanged));

	/// <summary>
	/// The committed value; CoerceValueProperty keeps it inside Minimum and Maximum.
	/// </summary>
	public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(ValueClicker), new FrameworkPropertyMetadata(0.0, ValuePropertyChanged, CoerceValueProperty));

	public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(ValueClicker), new FrameworkPropertyMetadata(double.MinValue, MinimumPropertyChanged));

	public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(ValueClicker), new FrameworkPropertyMetadata(double.MaxValue, MaximumPropertyChanged));

	public static readonly DependencyProperty CellWidthProperty = DependencyProperty.Register("CellWidth", typeof(int), typeof(ValueClicker), new FrameworkPropertyMetadata(14, CellWidthPropertyChanged));

	/// <summary>
	/// Fixed culture, so formatted text always uses '.', matching DecimalPointChar for the IndexOf
	/// searches.
	/// </summary>
	private readonly CultureInfo _culture = CultureInfo.GetCultureInfo("en-US");

	/// <summary>
	/// Gap between a cell and its arrow triangles, used by both Render and GetCellAt.
	/// </summary>
	private const int OffsetY = 3;

	/// <summary>
	/// Room reserved for the decimal point dot when Render works out how many cells fit.
	/// </summary>
	private const int DecimalPointExtent = 7;

	/// <summary>
	/// Rebuilt by UpdateCells in drawing order: the sign cell first, then the digits, then the
	/// DefaultZero cell.
	/// </summary>
	private List<Cell> _cells = new List<Cell>();

	private double _decimalPointX;

	/// <summary>
	/// Index of '.' in the last formatted text, or -1 if there was none; Render draws no dot when
	/// it is negative.
	/// </summary>
	private int _decimalPointIndex;

	/// <summary>
	/// Only grows through Math.Max, so the integer part never loses width when a bound shrinks.
	/// </summary>
	private int _leadingDigits;

	/// <summary>
	/// Stays null until TrailingDigitCount, Minimum or Maximum changes; ToString with a null format
	/// then uses general formatting.
	/// </summary>
	private string _formatString;

	/// <summary>
	/// Pending value on display; ValuePropertyChanged writes this field directly so the timer is
	/// not restarted.
	/// </summary>
	private double _currentValue;

	private DispatcherTimerTick _raiseValueChangedTimer;

	private DrawingVisualHost _visualHost;

	private const char DecimalPointChar = '.';

	static ValueClicker()
	{
		FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ValueClicker), new FrameworkPropertyMetadata(typeof(ValueClicker)));
	}

	/// <summary>
	/// Setter clamps to the bounds, restarts the debounce timer and redraws; cells turn yellow
	/// while this differs from Value.
	/// </summary>
	private double CurrentValue
	{
		get
		{
			return _currentValue;
		}
		set
		{
			if (value > Maximum)
			{
				_currentValue = Maximum;
			}
			else if (value < Minimum)
			{
				_currentValue = Minimum;
			}
			else
			{
				_currentValue = value;
			}
			// The timer is created on the first edit and reused afterwards.
			if (_raiseValueChangedTimer == null)
			{
				_raiseValueChangedTimer = new DispatcherTimerTick(this, TimeSpan.FromMilliseconds(250.0), raiseValueChangedTimer_Tick);
			}
			else
			{
				_raiseValueChangedTimer.Stop();
			}
			_raiseValueChangedTimer.Start();
			// Render reads cell positions, so the cells must be rebuilt first.
			UpdateCells();
			Render();
		}
	}

	public event ValueChangedRoutedEventHandler ValueChanged
	{
		add
		{
			AddHandler(ValueChangedEvent, value);
		}
		remove
		{
			RemoveHandler(ValueChangedEvent, value);
		}
	}

	private void RaiseValueChangedEvent(double value, bool isPending, double originalValue)
	{
		ValueChangedRoutedEventArgs e = new ValueChangedRoutedEventArgs(ValueChangedEvent, this, value, isPending, originalValue);
		RaiseEvent(e);
	}

	public int TrailingDigitCount
	{
		get
		{
			return (int)GetValue(TrailingDigitCountProperty);
		}
		set
		{
			SetValue(TrailingDigitCountProperty, value);
		}
	}

	/// <summary>
	/// Passing 0.0 leaves _leadingDigits unchanged unless it is 0: "0.00" gives an integer width of
	/// 1.
	/// </summary>
	private static void TrailingDigitCountPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
	{
		ValueClicker valueClicker = (ValueClicker)obj;
		valueClicker.CalculateDigitCount(0.0);
		valueClicker.UpdateCells();
		valueClicker.Render();
	}

	public double Value
	{
		get
		{
			return (double)GetValue(ValueProperty);
		}
		set
		{
			SetValue(ValueProperty, value);
		}
	}

	/// <summary>
	/// Raises the committed event, then syncs the pending value, which also clears the yellow
	/// highlight.
	/// </summary>
	private static void ValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
	{
		ValueClicker valueClicker = (ValueClicker)obj;
		double newValue = (double)e.NewValue;
		valueClicker.RaiseValueChangedEvent(newValue, isPending: false, newValue);
		valueClicker._currentValue = newValue;
		valueClicker.UpdateCells();
		valueClicker.Render();
	}

	/// <summary>
	/// Maximum is applied before Minimum, so when Minimum exceeds Maximum the result is Minimum:
	/// with Min 5 and Max 3, an input of 4 becomes 3, then 5.
	/// </summary>
	private static object CoerceValueProperty(DependencyObject obj, object value)
	{
		ValueClicker valueClicker = (ValueClicker)obj;
		double coercedValue = (double)value;
		if (coercedValue > valueClicker.Maximum)
		{
			coercedValue = valueClicker.Maximum;
		}
		if (coercedValue < valueClicker.Minimum)
		{
			coercedValue = valueClicker.Minimum;
		}
		return coercedValue;
	}

	public double Minimum
	{
		get
		{
			return (double)GetValue(MinimumProperty);
		}
		set
		{
			SetValue(MinimumProperty, value);
		}
	}

	/// <summary>
	/// Widens the digit count for the new bound. Assigning Value coerces it and redraws through
	/// ValuePropertyChanged; otherwise the redraw happens here.
	/// </summary>
	private static void MinimumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
	{
		ValueClicker valueClicker = (ValueClicker)obj;
		double minimum = (double)e.NewValue;
		valueClicker.CalculateDigitCount(minimum);
		if (valueClicker.Value < minimum)
		{
			valueClicker.Value = minimum;
		}
		else
		{
			valueClicker.UpdateCells();
			valueClicker.Render();
		}
	}

	public double Maximum
	{
		get
		{
			return (double)GetValue(MaximumProperty);
		}
		set
		{
			SetValue(MaximumProperty, value);
		}
	}

	/// <summary>
	/// Mirror of MinimumPropertyChanged for the upper bound.
	/// </summary>
	private static void MaximumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
	{
		ValueClicker valueClicker = (ValueClicker)obj;
		double maximum = (double)e.NewValue;
		valueClicker.CalculateDigitCount(maximum);
		if (valueClicker.Value > maximum)
		{
			valueClicker.Value = maximum;
		}
		else
		{
			valueClicker.UpdateCells();
			valueClicker.Render();
		}
	}

	public int CellWidth
	{
		get
		{
			return (int)GetValue(CellWidthProperty);
		}
		set
		{
			SetValue(CellWidthProperty, value);
		}
	}

	private static void CellWidthPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
	{
		ValueClicker valueClicker = (ValueClicker)obj;
		valueClicker.UpdateCells();
		valueClicker.Render();
	}

	/// <summary>
	/// Creates the visual that Render draws into and hooks clicks; cells built earlier or on the
	/// next size change fill it.
	/// </summary>
	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();
		_visualHost = GetTemplateChild("visualHost") as DrawingVisualHost;
		if (_visualHost != null)
		{
			_visualHost.VisualChild = new DrawingVisual();
			_visualHost.MouseLeftButtonDown += visualHost_MouseLeftButtonDown;
			Render();
		}
	}

	protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
	{
		base.OnRenderSizeChanged(sizeInfo);
		UpdateCells();
		Render();
	}

	/// <summary>
	/// Example: a width of 200 with CellWidth 14 fits (200-7-4)/16 = 11 cells. Cells past that
	/// count are not drawn and keep their previous DrawPosition.
	/// </summary>
	protected virtual void Render(DrawingContext dc)
	{
		Typeface typeface = new Typeface(TextElement.GetFontFamily(this), TextElement.GetFontStyle(this), TextElement.GetFontWeight(this), TextElement.GetFontStretch(this));
		SolidColorBrush textBrush = Brushes.Black;
		double fontSize = TextElement.GetFontSize(this);
		Func<string, FormattedText> createText = (string text) => new FormattedText(text, CultureInfo.InvariantCulture, base.FlowDirection, typeface, fontSize, textBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip)
		{
			Trimming = TextTrimming.CharacterEllipsis
		};
		Rect clientRect = ClientRect;
		// The height of "8" sets the height of every cell.
		double height = createText("8").Height;
		int visibleCellCount = Math.Min(_cells.Count, (int)((clientRect.Width - DecimalPointExtent - 4.0) / (CellWidth + 2)));
		double top = (clientRect.Height - height) / 2.0;
		Pen pen = new Pen(Brushes.Black, 1.0);
		Pen dimGrayPen = new Pen(Brushes.DimGray, 1.0);
		SolidColorBrush brush = ((CurrentValue != Value) ? Brushes.Yellow : Brushes.White);
		for (int i = 0; i < visibleCellCount; i++)
		{
			Cell cell = _cells[i];
			Rect rect = new Rect(cell.Left, top, CellWidth, height);
			// The half-pixel guidelines snap the 1-px borders to device pixels.
			dc.PushGuidelineSet(new GuidelineSet(new double[2] { rect.Left + 0.5, rect.Right + 0.5 }, new double[2] { rect.Top + 0.5, rect.Bottom + 0.5 }));
			if (cell.Type == CellType.DefaultZero)
			{
				// The reset cell grows half a width above and below and is split into a "d" half
				// and a "0" half; only the lower half resets the value.
				rect = new Rect(cell.Left, rect.Top - rect.Width / 2.0, rect.Width, rect.Height + rect.Width);
				Rect upperHalf = rect;
				upperHalf.Height /= 2.0;
				dc.DrawRectangle(Brushes.Gainsboro, null, upperHalf);
				Rect lowerHalf = upperHalf;
				lowerHalf.Y = upperHalf.Bottom;
				dc.DrawRectangle(Brushes.White, null, lowerHalf);
				DrawCenteredText(dc, createText("d"), upperHalf);
				DrawCenteredText(dc, createText("0"), lowerHalf);
				dc.PushGuidelineSet(new GuidelineSet(null, new double[1] { lowerHalf.Top + 0.5 }));
				dc.DrawLine(pen, new Point(lowerHalf.Left, lowerHalf.Top), new Point(lowerHalf.Right, lowerHalf.Top));
				dc.Pop();
			}
			else
			{
				dc.DrawRectangle(brush, null, rect);
				if (cell.Type == CellType.Sign)
				{
					// Math.Sign(0) is 0, so zero shows the positive sign from the current UI
					// culture.
					string text = ((Math.Sign(CurrentValue) < 0) ? CultureInfo.CurrentUICulture.NumberFormat.NegativeSign : CultureInfo.CurrentUICulture.NumberFormat.PositiveSign);
					DrawCenteredText(dc, createText(text), rect);
				}
				else
				{
					DrawCenteredText(dc, createText(cell.Digit.ToString()), rect);
				}
				// Up arrow: a triangle whose base lies OffsetY above the cell and whose apex is
				// half the text height higher.
				StreamGeometry streamGeometry = new StreamGeometry();
				using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
				{
					streamGeometryContext.BeginFigure(new Point(rect.Left + 2.0, rect.Top - OffsetY), isFilled: true, isClosed: true);
					streamGeometryContext.LineTo(new Point(rect.Right - 2.0, rect.Top - OffsetY), isStroked: true, isSmoothJoin: true);
					streamGeometryContext.LineTo(new Point(rect.Left + rect.Width / 2.0, rect.Top - height / 2.0 - OffsetY), isStroked: true, isSmoothJoin: true);
				}
				dc.DrawGeometry(Brushes.Gainsboro, dimGrayPen, streamGeometry);
				// Down arrow, mirrored below the cell.
				StreamGeometry streamGeometry2 = new StreamGeometry();
				using (StreamGeometryContext streamGeometryContext2 = streamGeometry2.Open())
				{
					streamGeometryContext2.BeginFigure(new Point(rect.Left + 2.0, rect.Bottom + OffsetY), isFilled: true, isClosed: true);
					streamGeometryContext2.LineTo(new Point(rect.Right - 2.0, rect.Bottom + OffsetY), isStroked: true, isSmoothJoin: true);
					streamGeometryContext2.LineTo(new Point(rect.Left + rect.Width / 2.0, rect.Bottom + height / 2.0 + OffsetY), isStroked: true, isSmoothJoin: true);
				}
				dc.DrawGeometry(Brushes.Gainsboro, dimGrayPen, streamGeometry2);
			}
			dc.DrawRectangle(null, pen, rect);
			// Saved for GetCellAt, so hit areas follow the last rendered layout.
			cell.DrawPosition = rect;
			dc.Pop();
		}
		// The dot is drawn only when the formatted text had a point and the dot fits inside the
		// visual.
		if (_decimalPointIndex >= 0 && _decimalPointX + DecimalPointExtent < clientRect.Right)
		{
			new Rect(_decimalPointX, top + (height - DecimalPointExtent), DecimalPointExtent, DecimalPointExtent);
			int radius = 3;
			// A radius-3 circle whose left edge sits at _decimalPointX, three units above the
			// bottom of the text row.
			dc.DrawEllipse(Brushes.Gainsboro, dimGrayPen, new Point(_decimalPointX + radius, top + (height - radius)), radius, radius);
		}
	}

	/// <summary>
	/// Disposing the DrawingContext commits the new drawing to the visual; nothing happens before
	/// the template is applied.
	/// </summary>
	private void Render()
	{
		if (_visualHost != null && _visualHost.VisualChild != null)
		{
			using DrawingContext dc = _visualHost.VisualChild.RenderOpen();
			Render(dc);
		}
	}

	/// <summary>
	/// Empty rectangle until the template supplies the visual host.
	/// </summary>
	private Rect ClientRect
	{
		get
		{
			if (_visualHost != null)
			{
				return new Rect(0.0, 0.0, _visualHost.ActualWidth, _visualHost.ActualHeight);
			}
			return new Rect(0.0, 0.0, 0.0, 0.0);
		}
	}

	/// <summary>
	/// Adds the cell's place value, e.g. 1 for the units digit and 0.1 for the first decimal; the
	/// CurrentValue setter clamps the result.
	/// </summary>
	private void IncrementCell(int cellIndex)
	{
		Cell cell = _cells[cellIndex];
		CurrentValue += cell.DigitFactor;
	}

	private void DecrementCell(int cellIndex)
	{
		Cell cell = _cells[cellIndex];
		CurrentValue -= cell.DigitFactor;
	}

	/// <summary>
	/// Returns the first cell in list order whose column contains x. The body is checked first,
	/// then bands Width/2+OffsetY tall above and below the cell; returns -1 with region None when
	/// no cell matches.
	/// </summary>
	private int GetCellAt(double x, double y, out CellRegion region)
	{
		for (int i = 0; i < _cells.Count; i++)
		{
			Rect drawPosition = _cells[i].DrawPosition;
			if (x >= drawPosition.Left && x <= drawPosition.Right)
			{
				if (y >= drawPosition.Top && y <= drawPosition.Bottom)
				{
					region = CellRegion.Body;
					return i;
				}
				if (y >= drawPosition.Top - drawPosition.Width / 2.0 - OffsetY && y <= drawPosition.Top)
				{
					region = CellRegion.UpArrow;
					return i;
				}
				if (y >= drawPosition.Bottom && y <= drawPosition.Bottom + drawPosition.Width / 2.0 + OffsetY)
				{
					region = CellRegion.DownArrow;
					return i;
				}
			}
		}
		region = CellRegion.None;
		return -1;
	}

	/// <summary>
	/// Trace with format "00.00", CellWidth 14 and value -3.5: the text is "03.50". The sign cell
	/// sits at 4, '0' at 20 (factor 10), '3' at 36 (factor 1), the dot at 52 with a 9-unit gap, '5'
	/// at 61 (0.1), '0' at 77 (0.01) and DefaultZero at 96.
	/// </summary>
	private void UpdateCells()
	{
		double cellStep = CellWidth + 2;
		Rect clientRect = ClientRect;
		// The sign is shown by its own cell, so only the magnitude is formatted.
		string text = Math.Abs(_currentValue).ToString(_formatString, _culture);
		double left = 4.0;
		int integerDigitCount = (_decimalPointIndex = text.IndexOf(DecimalPointChar));
		if (integerDigitCount < 0)
		{
			integerDigitCount = text.Length;
		}
		// The place value of the first digit; each following digit divides it by ten.
		double digitFactor = Math.Pow(10.0, integerDigitCount - 1);
		_cells.Clear();
		_cells.Add(new Cell
		{
			Left = left,
			Type = CellType.Sign
		});
		left += cellStep;
		for (int i = 0; i < text.Length; i++)
		{
			if (text[i] == DecimalPointChar)
			{
				_decimalPointX = left;
				left += 9.0;
				continue;
			}
			// Type is left at its default, Digit.
			_cells.Add(new Cell
			{
				Digit = text[i],
				DigitIndex = i,
				Left = left,
				DigitFactor = digitFactor
			});
			digitFactor /= 10.0;
			left += cellStep;
		}
		_cells.Add(new Cell
		{
			Left = left + 3.0,
			Type = CellType.DefaultZero
		});
	}

	/// <summary>
	/// Example: 1500 formats as "1500.00", giving an integer width of at least 4; with the default
	/// 6 trailing digits the format becomes "0000.000000".
	/// </summary>
	private void CalculateDigitCount(double number)
	{
		int integerDigitCount = Math.Abs(number).ToString("f", _culture).IndexOf(DecimalPointChar);
		_leadingDigits = Math.Max(_leadingDigits, integerDigitCount);
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append('0', _leadingDigits);
		stringBuilder.Append(DecimalPointChar);
		// The format string is rebuilt here whenever a bound or TrailingDigitCount changes.
		stringBuilder.Append('0', TrailingDigitCount);
		_formatString = stringBuilder.ToString();
	}

	/// <summary>
	/// Clicks map to edits of the pending value; the committed Value is not touched here.
	/// </summary>
	private void visualHost_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		Point position = e.GetPosition(_visualHost);
		int cellAt = GetCellAt(position.X, position.Y, out var region);
		if (cellAt < 0)
		{
			return;
		}
		Cell cell = _cells[cellAt];
		if (cell.Type == CellType.Sign)
		{
			switch (region)
			{
			// Body toggles the sign, the up arrow forces it positive and the down arrow forces it
			// negative; zero stays zero.
			case CellRegion.Body:
				CurrentValue = 0.0 - CurrentValue;
				return;
			case CellRegion.UpArrow:
				if (CurrentValue < 0.0)
				{
					CurrentValue = 0.0 - CurrentValue;
				}
				return;
			case CellRegion.DownArrow:
				if (CurrentValue > 0.0)
				{
					CurrentValue = 0.0 - CurrentValue;
				}
				return;
			}
		}
		if (cell.Type == CellType.DefaultZero)
		{
			// The check uses the enlarged DrawPosition, so only its lower "0" half resets; the
			// upper "d" half and the arrow regions are ignored.
			if (region == CellRegion.Body && position.Y >= cell.DrawPosition.Top + cell.DrawPosition.Height / 2.0)
			{
				CurrentValue = 0.0;
			}
		}
		else
		{
			// Body clicks on digit cells do nothing; only the arrows step the value.
			switch (region)
			{
			case CellRegion.UpArrow:
				IncrementCell(cellAt);
				break;
			case CellRegion.DownArrow:
				DecrementCell(cellAt);
				break;
			}
		}
	}

	private void DrawCenteredText(DrawingContext dc, FormattedText text, Rect rect)
	{
		Point origin = new Point(rect.Left + (rect.Width - text.Width) / 2.0, rect.Top + (rect.Height - text.Height) / 2.0);
		dc.DrawText(text, origin);
	}

	/// <summary>
	/// Stopping here means one pending event follows each pause in editing, carrying the pending
	/// value and the committed Value as the original.
	/// </summary>
	private void raiseValueChangedTimer_Tick(object sender, EventArgs e)
	{
		_raiseValueChangedTimer.Stop();
		RaiseValueChangedEvent(CurrentValue, isPending: true, Value);
	}

	public class ValueChangedRoutedEventArgs : RoutedEventArgs
	{
		public double Value { get; private set; }

		public bool IsPending { get; private set; }

		public double OriginalValue { get; private set; }

		public ValueChangedRoutedEventArgs(RoutedEvent routedEvent, object source, double value, bool isPending, double originalValue)
			: base(routedEvent, source)
		{
			Value = value;
			IsPending = isPending;
			OriginalValue = originalValue;
		}
	}

	/// <summary>
	/// Layout record; DrawPosition is filled in by Render, the rest by UpdateCells.
	/// </summary>
	private class Cell
	{
		public double Left { get; set; }

		public CellType Type { get; set; }

		public int DigitIndex { get; set; }

		public double DigitFactor { get; set; }

		public char Digit { get; set; }

		public Rect DrawPosition { get; set; }
	}

	private enum CellRegion
	{
		None,
		Body,
		UpArrow,
		DownArrow
	}

	private enum CellType
	{
		Digit,
		Sign,
		DefaultZero
	}

	public delegate void ValueChangedRoutedEventHandler(object sender, ValueChangedRoutedEventArgs e);
}
