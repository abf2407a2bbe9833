/*
 * Modal dialog that asks for a panel number: focus starts in its input field once loaded, and OK
 * closes it with a true result so the caller can read PanelNumber.
 */
using System.Windows;

namespace vsmPanel.Presentation.Dialogs;

public partial class PanelNumberDialog : Window
{
    public static readonly DependencyProperty PanelNumberProperty =
        DependencyProperty.Register(
            nameof(PanelNumber),
            typeof(int),
            typeof(PanelNumberDialog),
            new FrameworkPropertyMetadata(default(int)));

    public int PanelNumber
    {
        get => (int)GetValue(PanelNumberProperty);
        set => SetValue(PanelNumberProperty, value);
    }

    #region initialization

    public PanelNumberDialog()
    {
        InitializeComponent();
        // Focus is set on load, once the window and its field have been created and shown.
        Loaded += OnLoaded;
    }

    #endregion

    #region event handlers

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        idField.Focus();
    }

    private void okButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    #endregion
}
