using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Lib.Controls.Wpf;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// Represents a generic control to adjust the value by single clicks.
/// </summary>
[TemplatePart(Name = "PART_Content", Type = typeof(ContentControl))]
public class ValueClickerEx : Control
{
  #region routed events

  /// <summary>
  /// Identifies the <see cref="ValueChanged"/> routed event. It bubbles, so that the panel that
  /// lists the button (PanelVisual) receives it.
  /// </summary>
  public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
      "ValueChanged", RoutingStrategy.Bubble, typeof(ValueChangedRoutedEventHandler),
      typeof(ValueClickerEx));

  /// <summary>
  /// Represents the delegate for handling routed events that do not have special event data.
  /// </summary>
  /// <param name="sender">The source of the event.</param>
  /// <param name="e">A <see cref="ValueChangedRoutedEventArgs" /> that contains the event data.</param>
  public delegate void ValueChangedRoutedEventHandler(object sender, ValueChangedRoutedEventArgs e);

  /// <summary>
  /// Represents the <see cref="ValueChanged"/> event arguments.
  /// </summary>
  public class ValueChangedRoutedEventArgs : RoutedEventArgs
  {
    /// <summary>
    /// Gets the value after the value change.
    /// </summary>
    public double Value { get; private set; }

    /// <summary>
    /// Gets the value indicating whether the value is pending, i.e. has not been stabilized yet.
    /// </summary>
    public bool IsPending { get; private set; }

    /// <summary>
    /// Gets the value before the value change.
    /// </summary>
    public double OriginalValue { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ValueChangedRoutedEventArgs"/> class.
    /// </summary>
    /// <param name="routedEvent">The routed event.</param>
    /// <param name="source">The event source.</param>
    /// <param name="value">The new value.</param>
    /// <param name="isPending">If set to <c>true</c> the value is pending.</param>
    /// <param name="originalValue">The old value.</param>
    public ValueChangedRoutedEventArgs(RoutedEvent routedEvent, object source, double value, bool isPending,
      double originalValue) : base(routedEvent, source)
    {
      this.Value = value;
      this.IsPending = isPending;
      this.OriginalValue = originalValue;
    }
  }

  /// <summary>
  /// <para>Occurs when the value changed.</para>
  /// </summary>
  public event ValueChangedRoutedEventHandler ValueChanged
  {
    add { this.AddHandler(ValueChangedEvent, value); }
    remove { this.RemoveHandler(ValueChangedEvent, value); }
  }

  /// <summary>
  /// The same routine reports both the immediate change of Value (isPending false) and the delayed
  /// report of a clicked value (isPending true); OriginalValue is the committed Value in the latter
  /// case.
  /// </summary>
  private void RaiseValueChangedEvent(double value, bool isPending, double originalValue)
  {
    var newEventArgs = new ValueChangedRoutedEventArgs(ValueChangedEvent, this, value, isPending, originalValue);
    RaiseEvent(newEventArgs);
  }

  #endregion

  #region dependency properties

  /// <summary>
  /// Identifies the <see cref="TrailingDigitCount"/> dependency property.
  /// </summary>
  public static readonly DependencyProperty TrailingDigitCountProperty = DependencyProperty.Register("TrailingDigitCount", typeof(int),
      typeof(ValueClickerEx), new FrameworkPropertyMetadata(6,
      TrailingDigitCountPropertyChanged));

  /// <summary>
  /// Gets or sets the number of digits trailing the decimal point.
  /// </summary>
  /// <value>The number of digits trailing the decimal point. The default value is <c>6</c>.</value>
  public int TrailingDigitCount
  {
    get { return (int)GetValue(TrailingDigitCountProperty); }
    set { SetValue(TrailingDigitCountProperty, value); }
  }

  private static void TrailingDigitCountPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
  {
    var clicker = (ValueClickerEx)obj;
    clicker.CalculateDigitCount(clicker.Value);
    clicker.DrawCells();
    clicker.UpdateCells();
  }

  /// <summary>
  /// Identifies the <see cref="Value"/> dependency property.
  /// </summary>
  public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double),
      typeof(ValueClickerEx), new FrameworkPropertyMetadata(0.0,
      ValuePropertyChanged, CoerceValueProperty));

  /// <summary>
  /// Gets or sets the value.
  /// </summary>
  /// <value>The value. The default value is <c>0</c>.</value>
  public double Value
  {
    get { return (double)GetValue(ValueProperty); }
    set { SetValue(ValueProperty, value); }
  }

  /// <summary>
  /// Setting Value from outside raises ValueChanged at once with isPending false and discards any
  /// clicked value still pending, because _currentValue is overwritten with the new value.
  /// </summary>
  private static void ValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
  {
    var clicker = (ValueClickerEx)obj;
    var newValue = (double)e.NewValue;
    clicker.RaiseValueChangedEvent(newValue, false, newValue);
    clicker._currentValue = newValue;
    clicker.UpdateCells();
  }

  /// <summary>
  /// The maximum is applied before the minimum, so if Minimum is above Maximum the result is
  /// Minimum.
  /// </summary>
  private static object CoerceValueProperty(DependencyObject obj, object value)
  {
    var clicker = (ValueClickerEx)obj;
    var clickerValue = (double)value;

    if (clickerValue > clicker.Maximum)
      clickerValue = clicker.Maximum;

    if (clickerValue < clicker.Minimum)
      clickerValue = clicker.Minimum;

    return clickerValue;
  }

  /// <summary>
  /// Identifies the <see cref="Minimum"/> dependency property.
  /// </summary>
  public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double),
      typeof(ValueClickerEx), new FrameworkPropertyMetadata(double.MinValue,
      MinimumPropertyChanged));

  /// <summary>
  /// Gets or sets the minimum possible value.
  /// </summary>
  /// <value>
  /// The value of type <see cref="System.Double"/> representing the minimum possible value.
  /// The default value is <see cref="System.Double.MinValue"/>.
  /// </value>
  public double Minimum
  {
    get { return (double)GetValue(MinimumProperty); }
    set { SetValue(MinimumProperty, value); }
  }

  /// <summary>
  /// The format string is recomputed before clamping, because changing Value below triggers
  /// UpdateCells, which formats with it.
  /// </summary>
  private static void MinimumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
  {
    var clicker = (ValueClickerEx)obj;
    var minimum = (double)e.NewValue;
    // The leading digit count only ever grows, so a later, smaller Minimum keeps the wider
    // display.
    clicker.CalculateDigitCount(minimum);

    // Assigning Value raises ValueChanged and updates the cells; the cells are redrawn in
    // both branches.
    if (clicker.Value < minimum)
    {
      clicker.Value = minimum;
      clicker.DrawCells();
      clicker.UpdateCells();
    }
    else
    {
      clicker.DrawCells();
      clicker.UpdateCells();
    }
  }

  /// <summary>
  /// Identifies the <see cref="Maximum"/> dependency property.
  /// </summary>
  public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double),
      typeof(ValueClickerEx), new FrameworkPropertyMetadata(double.MaxValue,
      MaximumPropertyChanged));

  /// <summary>
  /// Gets or sets the maximum possible value.
  /// </summary>
  /// <value>
  /// The value of type <see cref="System.Double"/> representing the maximum possible value.
  /// The default value is <see cref="System.Double.MaxValue"/>.
  /// </value>
  public double Maximum
  {
    get { return (double)GetValue(MaximumProperty); }
    set { SetValue(MaximumProperty, value); }
  }

  /// <summary>
  /// Mirrors MinimumPropertyChanged; see the notes there on ordering and the growing digit count.
  /// </summary>
  private static void MaximumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
  {
    var clicker = (ValueClickerEx)obj;
    var maximum = (double)e.NewValue;
    clicker.CalculateDigitCount(maximum);

    if (clicker.Value > maximum)
    {
      clicker.Value = maximum;
      clicker.DrawCells();
      clicker.UpdateCells();
    }
    else
    {
      clicker.DrawCells();
      clicker.UpdateCells();
    }
  }

  /// <summary>
  /// Identifies the <see cref="CellWidth"/> dependency property.
  /// </summary>
  public static readonly DependencyProperty CellWidthProperty = DependencyProperty.Register("CellWidth", typeof(int),
      typeof(ValueClickerEx), new FrameworkPropertyMetadata(16, CellWidthPropertyChanged));

  /// <summary>
  /// Gets or sets the size of the cell.
  /// Cells depend on <b>CellWidth</b> for their <see cref="Canvas.WidthProperty"/> and <see cref="Canvas.HeightProperty"/> definitions.
  /// </summary>
  /// <value>The width and height of the cell. The default value is <c>16</c>.</value>
  public int CellWidth
  {
    get { return (int)GetValue(CellWidthProperty); }
    set { SetValue(CellWidthProperty, value); }
  }

  private static void CellWidthPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) =>
    ((ValueClickerEx)obj).DrawCells();

  /// <summary>
  /// Identifies the <see cref="IsAnyCellSelected"/> dependency property.
  /// </summary>
  public static readonly DependencyProperty IsAnyCellSelectedProperty = DependencyProperty.Register("IsAnyCellSelected",
      typeof(bool), typeof(ValueClickerEx), new FrameworkPropertyMetadata(false));

  /// <summary>
  /// Gets or sets a value indicating whether any is selected.
  /// </summary>
  /// <value><c>true</c> if any cell is selected; otherwise, <c>false</c>.</value>
  public bool IsAnyCellSelected
  {
    get { return (bool)GetValue(IsAnyCellSelectedProperty); }
    set { SetValue(IsAnyCellSelectedProperty, value); }
  }

  /// <summary>
  /// Identifies the <see cref="NextValueLowerMin"/> dependency property.
  /// </summary>
  public static readonly DependencyProperty ValueLowerMinProperty = DependencyProperty.Register("NextValueLowerMin", typeof(bool),
      typeof(ValueClickerEx), new FrameworkPropertyMetadata(false));

  /// <summary>
  /// Gets or sets a value indicating whether the next value would be lower than the minimum.
  /// </summary>
  /// <value><c>true</c> if the next value would be lower than the miminum; otherwise, <c>false</c>.</value>
  public bool NextValueLowerMin
  {
    get { return (bool)GetValue(ValueLowerMinProperty); }
    set { SetValue(ValueLowerMinProperty, value); }
  }

  /// <summary>
  /// Identifies the <see cref="NextValueGreaterMax"/> dependency property.
  /// </summary>
  public static readonly DependencyProperty ValueGreaterMaxProperty = DependencyProperty.Register("NextValueGreaterMax",
      typeof(bool), typeof(ValueClickerEx), new FrameworkPropertyMetadata(false));

  /// <summary>
  /// Gets or sets a value indicating whether the next value would be greater than the maximum.
  /// </summary>
  /// <value><c>true</c> if the next value would be greater than the maximum; otherwise, <c>false</c>.</value>
  public bool NextValueGreaterMax
  {
    get { return (bool)GetValue(ValueGreaterMaxProperty); }
    set { SetValue(ValueGreaterMaxProperty, value); }
  }

  /// <summary>
  /// Identifies the <see cref="InconsistantValueBackgroundColor"/> dependency property.
  /// </summary>
  public static readonly DependencyProperty InconsistantValueBackgroundColorProperty =
      DependencyProperty.Register("InconsistantValueBackgroundColor", typeof(Color),
      typeof(ValueClickerEx), new UIPropertyMetadata(Colors.Yellow));

  /// <summary>
  /// Gets or sets the inconsistant value background color.
  /// This color is applied, when not all displayed values of selected elements match to the shown value.
  /// </summary>
  /// <value>The inconsistant value background color.
  /// The default value is<see cref="Colors.Yellow"/>.</value>
  public Color InconsistantValueBackgroundColor
  {
    get { return (Color)GetValue(InconsistantValueBackgroundColorProperty); }
    set { SetValue(InconsistantValueBackgroundColorProperty, value); }
  }

  /// <summary>
  /// Identifies the <see cref="InconsistantValueForegroundColor"/> dependency property.
  /// </summary>
  public static readonly DependencyProperty InconsistantValueForegroundColorProperty =
      DependencyProperty.Register("InconsistantValueForegroundColor", typeof(Color),
      typeof(ValueClickerEx), new UIPropertyMetadata(Colors.Black));

  /// <summary>
  /// Gets or sets the inconsistant value foreground color.
  /// This color is applied, when not all displayed values of selected elements match to the shown value.
  /// </summary>
  /// <value>The inconsistant value foreground color. The default value is <see cref="Colors.Black"/>.</value>
  public Color InconsistantValueForegroundColor
  {
    get { return (Color)GetValue(InconsistantValueForegroundColorProperty); }
    set { SetValue(InconsistantValueForegroundColorProperty, value); }
  }

  #endregion

  static ValueClickerEx() =>
    DefaultStyleKeyProperty.OverrideMetadata(typeof(ValueClickerEx),
      new FrameworkPropertyMetadata(typeof(ValueClickerEx)));

  /// <summary>
  /// Holds a detached ListBox when the template has no "cellContainer", so the handlers below
  /// always have a target.
  /// </summary>
  private ListBox? _cellContainer;

  private readonly CultureInfo _culture = CultureInfo.GetCultureInfo("en-US");

  private ObservableCollection<Cell> _cells = new ObservableCollection<Cell>();

  private CellPanel _cellPanel = new();

  /// <summary>
  /// The value being clicked; it differs from Value until the timer commits nothing and only
  /// reports it as pending.
  /// </summary>
  private double _currentValue;

  private int _leadingDigits;

  private string? _formatString;

  /// <summary>
  /// When overridden in a derived class, is invoked
  /// whenever application code or internal processes (such as a rebuilding layout pass) call
  /// <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element
  /// displays in an application. For more information, see Remarks.
  /// </summary>
  public override void OnApplyTemplate()
  {
    base.OnApplyTemplate();

    // The template part is looked up by the name "cellContainer", not by the declared
    // "PART_Content".
    this._cellContainer = GetTemplateChild("cellContainer") as ListBox;

    if (this._cellContainer == null)
      this._cellContainer = new ListBox();

    this._cellContainer.PreviewKeyDown += cellContainer_PreviewKeyDown;
    this._cellContainer.SelectionChanged += cellContainer_SelectionChanged;
    this._cellContainer.ItemsSource = this._cells;

    if (GetTemplateChild("addButton") is RepeatButton addButton)
      addButton.Click += IncrementCell_Click;

    if (GetTemplateChild("subButton") is RepeatButton subButton)
      subButton.Click += DecrementCell_Click;

    if (GetTemplateChild("resetButton") is Button resetButton)
      resetButton.Click += resetButton_Click;

    // Each call of OnApplyTemplate adds another Loaded handler, so handlers accumulate if the
    // template is reapplied.
    Loaded += (sender, e) =>
    {
      var itemsPresenter = GetVisualChild<ItemsPresenter>(this._cellContainer);

      if (itemsPresenter == null)
        return;

      this._cellPanel = GetVisualChild<CellPanel>(itemsPresenter);

      // this._cellPanel being null means that the ListBox probably has not finished it's initialization yet.
      // Maybe another ListBox - and not the one that uses the _cellPanel for its layout - has caused the ValueClickerEx.Loaded event.
      // This could happen, when the ValueClickerEx is used mutliple times in the same XAML code.
      // Thus, a new instance of CellPanel must be created, despite the ListBox.Loaded event might be raised a second time afterwards properly.
      this._cellPanel ??= new CellPanel();

      this._cellPanel.ParentWidth = ClientWidth;
    };
  }

  protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
  {
    base.OnRenderSizeChanged(sizeInfo);
    this._cellPanel.ParentWidth = ClientWidth;

    DrawCells();
    UpdateCells();
  }

  /// <summary>
  /// Zero counts as positive, so the sign cell never shows a negative sign for zero.
  /// </summary>
  private int Sign => Math.Sign(CurrentValue) < 0 ? -1 : 1;

  /// <summary>
  /// The sign text comes from the current UI culture, while digits are formatted with en-US so that
  /// '.' is always the decimal point.
  /// </summary>
  private string SignString => Sign < 0
    ? CultureInfo.CurrentUICulture.NumberFormat.NegativeSign
    : CultureInfo.CurrentUICulture.NumberFormat.PositiveSign;

  /// <summary>
  /// The setter clamps to Minimum and Maximum and restarts a 250 ms timer, so ValueChanged with
  /// isPending true fires only after clicking pauses for 250 ms. Value itself is not changed here.
  /// </summary>
  private double CurrentValue
  {
    get { return this._currentValue; }
    set
    {
      if (value > this.Maximum)
        this._currentValue = this.Maximum;
      else if (value < this.Minimum)
        this._currentValue = this.Minimum;
      else
        this._currentValue = value;

      if (this._raiseValueChangedTimer == null)
      {
        this._raiseValueChangedTimer = new DispatcherTimerTick(
          this, TimeSpan.FromMilliseconds(250), raiseValueChangedTimer_Tick);
      }
      else
      {
        // At every call of CurrentValue.set the _raiseValueChangedTimer must be stopped
        // as it is unknown how much time (if at all) there is a new value.
        this._raiseValueChangedTimer.Stop();
      }

      this._raiseValueChangedTimer.Start();

      // Let the value display always show the current value.
      UpdateCells();
    }
  }

  private double ClientWidth => this.ActualWidth;

  private DispatcherTimerTick? _raiseValueChangedTimer;

  /// <summary>
  /// The timer is one-shot: it stops itself so the pending value is reported exactly once per
  /// pause.
  /// </summary>
  private void raiseValueChangedTimer_Tick(object? sender, EventArgs e)
  {
    this._raiseValueChangedTimer!.Stop();
    RaiseValueChangedEvent(CurrentValue, true, this.Value);
  }

  private void cellContainer_PreviewKeyDown(object sender, KeyEventArgs e)
  {
    switch (e.Key)
    {
      case Key.Up:
      case Key.W:
        IncrementCell_Click(null, null);

        break;
      case Key.Down:
      case Key.S:
        DecrementCell_Click(null, null);
        break;
      case Key.A:
        // A and D move the selected cell left and right; the lower bound keeps the index from
        // going below the sign cell.
        if (this._cellContainer!.SelectedIndex > 0)
        {
          --this._cellContainer.SelectedIndex;
        }
        break;
      case Key.D:
        if (this._cellContainer!.SelectedIndex < this._cells.Count)
        {
          ++this._cellContainer.SelectedIndex;
        }
        break;
    }
  }

  private void cellContainer_SelectionChanged(object sender, SelectionChangedEventArgs e) =>
    IsAnyCellSelected = this._cellContainer!.SelectedIndex >= 0;

  private void resetButton_Click(object sender, RoutedEventArgs e) => CurrentValue = 0;

  private void IncrementCell_Click(object? sender, RoutedEventArgs? e)
  {
    var cell = this._cellContainer!.SelectedItem as Cell;

    if (cell == null)
      return;

    this.NextValueLowerMin = false;

    if (cell.Type == CellType.Digit)
    {
      var digitFactor = cell.DigitFactor;
      // The flag is computed from the unclamped sum, so it is true when the click reaches or
      // passes Maximum, even though CurrentValue is clamped.
      this.NextValueGreaterMax = (CurrentValue + digitFactor) >= Maximum;
      CurrentValue += digitFactor;
    }
    else if (cell.Type == CellType.Sign)
    {
      // On increment, the sign cell only flips a negative value to positive; a positive value is
      // left unchanged.
      var newValue = Sign < 0 ? -1 * CurrentValue : CurrentValue;
      this.NextValueGreaterMax = newValue >= Maximum;
      CurrentValue = newValue;
    }
  }

  private void DecrementCell_Click(object? sender, RoutedEventArgs? e)
  {
    var cell = this._cellContainer!.SelectedItem as Cell;

    if (cell == null)
      return;

    this.NextValueGreaterMax = false;

    if (cell.Type == CellType.Digit)
    {
      var digitFactor = cell.DigitFactor;
      this.NextValueLowerMin = (CurrentValue - digitFactor) <= Minimum;
      CurrentValue -= digitFactor;
    }
    else if (cell.Type == CellType.Sign)
    {
      // On decrement, the sign cell only flips a positive value to negative.
      var newValue = Sign > 0 ? -1 * CurrentValue : CurrentValue;
      this.NextValueLowerMin = newValue <= Minimum;
      CurrentValue = newValue;
    }
  }

  /// <summary>
  /// Rebuilds one sign cell plus one cell per formatted digit. Each digit's DigitFactor is its
  /// place value, e.g. "012.50" gives factors 100, 10, 1, 0.1, 0.01.
  /// </summary>
  private void DrawCells()
  {
    this._cells.Clear();

    var txtNum = Math.Abs(CurrentValue).ToString(this._formatString, this._culture);
    var ixInitialCommaIndex = txtNum.IndexOf(DecimalPointChar);
    var ixCommaIndex = txtNum.IndexOf(DecimalPointChar);

    if (ixCommaIndex < 0)
      ixCommaIndex = txtNum.Length;

    // With the point at index 3, the first digit's factor is 10^2 = 100; without a point the whole
    // string counts as integer digits.
    var digitFactor = Math.Pow(10, ixCommaIndex - 1);

    this._cells.Add(new Cell { Type = CellType.Sign });

    for (int i = 0, count = txtNum.Length; i < count; ++i)
    {
      if (txtNum[i] == DecimalPointChar)
        continue;

      this._cells.Add(new Cell
      {
        DigitFactor = digitFactor,
        Type = CellType.Digit,
        IsDecimalPointBefore = ixInitialCommaIndex != -1 && (ixInitialCommaIndex + 1) == i
      });

      digitFactor /= 10;
    }
  }

  /// <summary>
  /// Fills the existing cells with the digits of CurrentValue and flags them inconsistent while it
  /// differs from Value.
  /// </summary>
  private void UpdateCells()
  {
    var valuesDiffer = Value != CurrentValue;
    this._cells.ForEach(cell => cell.IsDigitInconsistent = valuesDiffer);

    var txtNum = Math.Abs(CurrentValue).ToString(_formatString, this._culture);
    var commaIndex = txtNum.IndexOf(DecimalPointChar);

    if (commaIndex >= 0)
      txtNum = txtNum.Remove(commaIndex, 1);

    if (this._cells.Count == 0)
      return;

    this._cells[0].Digit = SignString;

    // the initialization of the long ListBox may take a little bit longer...
    // because this method is sometimes called before the cells have been created,
    // we need to check before assigning their text
    if (this._cells.Count - 1 == txtNum.Length)
    {
      for (int i = 0, count = txtNum.Length; i < count; ++i)
      {
        var text = GetFormatedText(txtNum[i].ToString());
        this._cells[i + 1].Digit = text.Text;
      }
    }
  }

  /// <summary>
  /// Example: a number of 1234.5 formats as "1234.50", giving index 4, and with TrailingDigitCount
  /// 6 the format becomes "0000.000000".
  /// </summary>
  private void CalculateDigitCount(double number)
  {
    // With no point in the text, IndexOf returns -1, and Math.Max keeps the previous count.
    var index = Math.Abs(number)
      .ToString("f", this._culture)
      .IndexOf(DecimalPointChar);

    this._leadingDigits = Math.Max(this._leadingDigits, index);

    var sb = new StringBuilder();
    sb.Append('0', this._leadingDigits);
    sb.Append(DecimalPointChar);
    sb.Append('0', this.TrailingDigitCount);
    this._formatString = sb.ToString();
  }

  private FormattedText GetFormatedText(string text)
  {
    var typeface = new Typeface(TextElement.GetFontFamily(this), TextElement.GetFontStyle(this),
      TextElement.GetFontWeight(this), TextElement.GetFontStretch(this));

    var foreground = Brushes.Black;
    var emSize = TextElement.GetFontSize(this);

    var formattedText = new FormattedText(text,
      CultureInfo.InvariantCulture, FlowDirection, typeface, emSize, foreground,
      VisualTreeHelper.GetDpi(this).PixelsPerDip)
      { Trimming = TextTrimming.CharacterEllipsis };

    return formattedText;
  }

  /// <summary>
  /// Depth-first search that returns the first descendant of type T, or null when none exists.
  /// </summary>
  private static T? GetVisualChild<T>(DependencyObject dep) where T : class
  {
    if (dep != null)
    {
      int childCount = VisualTreeHelper.GetChildrenCount(dep);

      for (int i = 0; i < childCount; i++)
      {
        var child = VisualTreeHelper.GetChild(dep, i);

        if (child is T t)
          return t;

        var item = GetVisualChild<T>(child);

        if (item != null)
          return item;
      }
    }

    return null;
  }

  private const char DecimalPointChar = '.';

  private enum CellType
  {
    Digit,
    Sign,
  }

  class Cell : System.ComponentModel.INotifyPropertyChanged
  {
    private string _digit;
    private CellType _type;
    private bool _isDecimalPointBefore;
    private bool _isDigitInconsistent;

    public string Digit
    {
      get { return this._digit; }
      set
      {
        this._digit = value;

        // Sign cells skip the numeric parse because their text is a sign, not a digit.
        if (this.Type == CellType.Digit)
          this.DigitValue = Convert.ToDouble(Digit);

        OnPropertyChanged("Digit");
      }
    }

    public double DigitValue { get; private set; }

    public CellType Type
    {
      get { return this._type; }
      set
      {
        this._type = value;
        OnPropertyChanged("Type");
      }
    }

    public double DigitFactor { get; set; }

    public bool IsDecimalPointBefore
    {
      get { return this._isDecimalPointBefore; }
      set
      {
        this._isDecimalPointBefore = value;
        OnPropertyChanged("IsDecimalPointBefore");
      }
    }

    public bool IsDigitInconsistent
    {
      get { return this._isDigitInconsistent; }
      set
      {
        this._isDigitInconsistent = value;
        OnPropertyChanged("IsDigitInconsistent");
      }
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }
  }
}
