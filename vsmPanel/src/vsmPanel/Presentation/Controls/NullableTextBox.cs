/*
 * Extends the watermarked text box with a NullableText property that, unlike Text, can hold null,
 * plus a template toggle button whose checked state is two-way bound to it. Typing copies Text
 * into NullableText once NullableText is non-null or the text passes IsVisible. Setting
 * NullableText from outside copies it into Text. The _commitText flag keeps these two paths from
 * feeding each other.
 */
namespace vsmPanel.Presentation.Controls;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Extensions;
using vsmPanel.Presentation.XamlHelpers;

/// <summary>
/// The toggle button part is optional; without it only the text path works.
/// </summary>
[TemplatePart(Name = "PART_IsNullCheckBox", Type = typeof(ToggleButton))]
public class NullableTextBox : WatermarkedTextBox
{
    #region Static Fields
    public static readonly DependencyProperty NullableTextProperty =
       DependencyProperty.Register("NullableText", typeof(string), typeof(NullableTextBox),
           new FrameworkPropertyMetadata(null, NullableTextPropertyChanged));
	#endregion Static Fields

	#region Constructors
	static NullableTextBox()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof (NullableTextBox), new FrameworkPropertyMetadata(typeof (NullableTextBox)));
	}
	#endregion Constructors

	#region Properties
	public string NullableText
    {
        get => (string)GetValue(NullableTextProperty);
        set => SetValue(NullableTextProperty, value);
    }
    #endregion Properties

    #region Static Functions
    /// <summary>
    /// Copies into Text only when the change did not come from OnTextChanged, which clears
    /// _commitText around its own write.
    /// </summary>
    private static void NullableTextPropertyChanged ( DependencyObject obj, DependencyPropertyChangedEventArgs e )
    {
        var self = (NullableTextBox)obj;
        var newValue = (string)e.NewValue;
        if (self._commitText)
        {
            self.Text = newValue;
        }
    }
    #endregion Static Functions

    #region Member Functions
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        AttachVisualTree ();
    }
    #endregion Member Functions

    #region Event Overloads
    /// <summary>
    /// While NullableText is null, text that fails IsVisible leaves it null, so the box stays in
    /// its null state until the text passes or the value is set elsewhere.
    /// </summary>
    protected override void OnTextChanged ( TextChangedEventArgs e )
    {
        _commitText = false;
        if (NullableText != null || Text.IsVisible ())
        {
            NullableText = Text;
        }
        _commitText = true;
        base.OnTextChanged(e);
    }
    #endregion Event Overloads

    #region Implementation
    /// <summary>
    /// Detaching first drops the binding on a button from an earlier template. TemplatedParent
    /// resolves to this text box because the button lives in its template, and
    /// NotNullToBooleanConverter maps NullableText to IsChecked and back.
    /// </summary>
    private void AttachVisualTree ()
    {
        DetachVisualTree ();

        _isNullCheckBox 					= GetTemplateChild("PART_IsNullCheckBox") as ToggleButton;
        _contentHostElement 				= GetTemplateChild("PART_ContentHost") as FrameworkElement;

        if ( _isNullCheckBox != null )
        {
            _isNullCheckBox.SetBinding ( ToggleButton.IsCheckedProperty, new Binding (NullableTextProperty.Name) {
                RelativeSource                  = new RelativeSource (RelativeSourceMode.TemplatedParent),
                Converter                       = new NotNullToBooleanConverter (),
                Mode                            = BindingMode.TwoWay
            });
        }
    }
    private void DetachVisualTree ()
    {
        if (_isNullCheckBox != null)
            _isNullCheckBox.ClearBinding    ( ToggleButton.IsCheckedProperty );

        _isNullCheckBox 					= null;
        _contentHostElement 				= null;
    }
    #endregion Implementation

    #region Fields
    /// <summary>
    /// True except during the NullableText write inside OnTextChanged.
    /// </summary>
    private bool                            _commitText = true;
    private ToggleButton?					_isNullCheckBox;
    private FrameworkElement?				_contentHostElement;
    #endregion Fields
}
