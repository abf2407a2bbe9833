/*
 * A Slider that adds label, colour and min/max label properties for its template. It takes values
 * pushed in from outside through InboundValue without treating them as user changes, and it tracks
 * whether the user is pressing it. Inbound values are skipped while the thumb is being dragged.
 * They are mapped through the bound PanelButtonProxy when its ParameterType is 1. Two shared
 * large-step commands pass through to Slider's own paging commands and are turned off while a
 * touch is down. Mouse press and release set the flag reported through IUserActiveProvider.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using vsmPanel.Presentation.State;
using vsmPanel.PresentationBinding;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.Controls;

public class LabeledSlider : Slider, IUserActiveProvider
{
  #region LowColor

  public static readonly DependencyProperty LowColorProperty = DependencyProperty.Register(nameof(LowColor), typeof(ColorArgb), typeof(LabeledSlider), new FrameworkPropertyMetadata(default(ColorArgb)));

  public ColorArgb LowColor
  {
    get => (ColorArgb)GetValue(LowColorProperty);
    set => SetValue(LowColorProperty, value); 
  }

  #endregion

  #region HighColor

  public static readonly DependencyProperty HighColorProperty = DependencyProperty.Register(nameof(HighColor), typeof(ColorArgb), typeof(LabeledSlider), new FrameworkPropertyMetadata(default(ColorArgb)));

  public ColorArgb HighColor
  {
    get => (ColorArgb)GetValue(HighColorProperty);
    set => SetValue(HighColorProperty, value);
  }

  #endregion

  #region Commands

  /// <summary>
  /// These stay null until the first LabeledSlider is constructed, so the public command getters
  /// return null before then.
  /// </summary>
  private static RoutedCommand s_decreseLargeCommand;
  private static RoutedCommand s_increseLargeCommand;

  static LabeledSlider()
  {
    FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LabeledSlider), new FrameworkPropertyMetadata(typeof(LabeledSlider)));
  }

  public LabeledSlider()
  {
    ValueChanged += Handle_ValueChanged;
    PreviewMouseDown += Handle_PreviewMouseDown;
    PreviewMouseUp += Handle_PreviewMouseUp;

    PreviewTouchDown += LabeledSlider_PreviewTouchDown;
    PreviewTouchUp += LabeledSlider_PreviewTouchUp;
      
    // These statics are created once and shared by all instances; each instance binds them to
    // its own handlers.
    s_decreseLargeCommand ??= new System.Windows.Input.RoutedCommand("DecreaseLargeCommand", typeof(System.Windows.Controls.Slider));
    s_increseLargeCommand ??= new System.Windows.Input.RoutedCommand("IncreaseLargeCommand", typeof(System.Windows.Controls.Slider));

    // Each instance adds its own bindings, so running a shared command reaches the handlers of the
    // slider it was sent to.
    CommandBinding decrease = new CommandBinding();

    decrease.Command = s_decreseLargeCommand;
    decrease.Executed += DecreseLargeCommand_Executed;
    decrease.CanExecute += DecreaseLargeCommand_CanExecute;
    CommandBindings.Add(decrease);

    CommandBinding increase = new CommandBinding();
    increase.Command = s_increseLargeCommand;
    increase.Executed += IncreaseLargeCommand_Executed;
    increase.CanExecute += IncreaseLargeCommand_CanExecute;
    CommandBindings.Add(increase);
  }

  public static RoutedCommand IncreaseLargeCommand
  {
    get { return s_increseLargeCommand; }
  }

  void IncreaseLargeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
  {
    var slider = sender as Slider;
    if (slider != null)
    {
      // The built-in Slider command moves the value by one LargeChange on the sender.
      System.Windows.Controls.Slider.IncreaseLarge.Execute(null, slider);
    }
  }

  void IncreaseLargeCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
  {
    // While a touch is down, the command reports that it can't execute, so no large step runs
    // during the touch.
    e.CanExecute = !_isTouch;
  }

  public static RoutedCommand DecreaseLargeCommand
  {
    get { return s_decreseLargeCommand; }
  }

  void DecreseLargeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
  {
    var slider = sender as Slider;
    if (slider != null)
    {
      System.Windows.Controls.Slider.DecreaseLarge.Execute(null, slider);
    }
  }

  void DecreaseLargeCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
  {
    e.CanExecute = !_isTouch;
  }

  #endregion

  #region InboundValue

  /// <summary>
  /// Values arrive here from outside and reach Value only through InboundValuePropertyChanged.
  /// </summary>
  public static readonly DependencyProperty InboundValueProperty = DependencyProperty.Register(nameof(InboundValue), typeof(int), typeof(LabeledSlider), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(InboundValuePropertyChanged), new CoerceValueCallback(CoerceInboundValueProperty)));

  public int InboundValue
  {
    get => (int)GetValue(InboundValueProperty); 
    set => SetValue(InboundValueProperty, value); 
  }

  private bool _isTouch;

  private bool _interceptValueChanged;

  private static void InboundValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
  {
    LabeledSlider self = (LabeledSlider)obj;

    bool updateValue = true;

    // If no template is set, the value goes through. If a track is found, only Thumb.IsDragging
    // decides. If no track is found, the value still goes through while the control has no visual
    // children yet.
    if (self.Template is not null)
    {
      // While the drag operation is active, or no track is found in an applied template, the value
      // is not updated.
      if (self.Template.FindName("PART_Track", self) is not System.Windows.Controls.Primitives.Track track ? self.VisualChildrenCount > 0 : track.Thumb.IsDragging)
      {
        updateValue = false;
      }
    }

    if (updateValue)
    {
      // The value is applied only when the DataContext is a PanelButtonProxy. With any other
      // DataContext, InboundValue has no effect on Value.
      if (self.DataContext is PanelButtonProxy panelButton)
      {
        // The flag wraps the assignment so that Handle_ValueChanged marks the resulting
        // ValueChanged as handled. This tells it apart from a change made by the user.
        self._interceptValueChanged = true;

        if (panelButton.ParameterType == 1)
        {
          // ParameterType 1 converts the incoming value with MapValueSparseToPacked. Every other
          // type uses it as given.
          self.Value = panelButton.MapValueSparseToPacked((int)e.NewValue);
        }
        else
        {
          self.Value = (int)e.NewValue;
        }

        self._interceptValueChanged = false;
      }
    }
  }

  private static object CoerceInboundValueProperty(DependencyObject obj, object value)
  {
    // The coercion only casts the value and returns it unchanged.
    return (int)value;
  }

  #endregion

  #region Labels

  public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(nameof(Labels), typeof(IList<string>), typeof(LabeledSlider), new FrameworkPropertyMetadata(null, LabelsPropertyChanged));

  public IList<string> Labels
  {
    get => (IList<string>)GetValue(LabelsProperty);
    set => SetValue(LabelsProperty, value);
  }

  private static void LabelsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
  {
    LabeledSlider self = (LabeledSlider)obj;

    IList<string> labels = (IList<string>)e.NewValue;
    // A null or empty list leaves the ticks and range as they were. A non-empty list gives one
    // whole position per label: 5 labels set the range to 0 through 4, and the explicit ticks are
    // cleared.
    if (labels?.Any() == true)
    {
      self.Ticks = null;
      self.Minimum = 0;
      self.Maximum = labels.Count - 1;
    }
  }

  #endregion

  #region MinimumLabel

  public static readonly DependencyProperty MinimumLabelProperty = DependencyProperty.Register(nameof(MinimumLabel), typeof(string), typeof(LabeledSlider), new FrameworkPropertyMetadata(null));

  public string MinimumLabel
  {
    get => (string)GetValue(MinimumLabelProperty); 
    set => SetValue(MinimumLabelProperty, value); 
  }

  #endregion

  #region MaximumLabel

  public static readonly DependencyProperty MaximumLabelProperty = DependencyProperty.Register(nameof(MaximumLabel), typeof(string), typeof(LabeledSlider), new FrameworkPropertyMetadata(null));

  public string MaximumLabel
  {
    get => (string)GetValue(MaximumLabelProperty);
    set => SetValue(MaximumLabelProperty, value);
  }

  #endregion

  private void Handle_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
  {
    // This is true only during the assignment in InboundValuePropertyChanged, so user changes keep
    // routing as usual.
    if (_interceptValueChanged)
    {
      e.Handled = true;
    }
  }

  private bool _isUserActive;

  private void Handle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
  {
    _isUserActive = true;
    // Handled is set to false so the press goes on to the slider's own thumb and track handling.
    e.Handled = false;
  }

  private void Handle_PreviewMouseUp(object sender, MouseButtonEventArgs e)
  {
    _isUserActive = false;
    e.Handled = false;
  }

  private void LabeledSlider_PreviewTouchUp(object sender, System.Windows.Input.TouchEventArgs e)
  {
    // This touch flag is what the two large-step CanExecute handlers read.
    _isTouch = false;
  }

  private void LabeledSlider_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
  {
    _isTouch = true;
  }

  #region IUserActiveProvider Members

  bool IUserActiveProvider.IsUserActive
  {
    // True from a mouse press on the slider until the next mouse release on it.
    get { return _isUserActive; }
  }

  #endregion
}
