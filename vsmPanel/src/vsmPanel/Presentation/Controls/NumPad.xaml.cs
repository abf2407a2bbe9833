/*
 * Code-behind for a numeric keypad that forwards each button press to the NumPadViewModel taken
 * from DataContext. A press is identified by the button's Content: Enter, +/- and Del call their
 * own commands, and any other label is entered as text. Pressing "0/+" enters 0 and, unless a
 * click cancels it within one second, replaces it with "+".
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using vsmPanel.PresentationBinding;

namespace vsmPanel.Presentation.Controls;
/// <summary>
/// Interaction logic for NumPad.xaml
/// </summary>
public partial class NumPad : UserControl
{
    #region Constructors
    public NumPad()
    {
        InitializeComponent ();
    }
    #endregion Constructors

    #region Member Functions
    private NumPadViewModel? ViewModel => (NumPadViewModel?)DataContext;
    #endregion Member Functions

    #region EventHandlers
    private void Button_MouseDown ( object sender, MouseEventArgs e )
    {
        // The button's Content must be a string, or this cast throws.
        string label                    = (string)((Button)sender).Content;
        switch (label)
        {
            case "Enter":
                ViewModel.EnterClicked ();
                break;
            case "+/-":
                ViewModel.SignClicked ();
                break;
            case "Del":
                ViewModel.DeleteClicked ();
                break;
            case "0/+":
                ViewModel.EnterText("0");
                _mouseDownTime          = System.Diagnostics.Stopwatch.GetTimestamp ();
                // The token is captured at press time, so replacing _cts later does not detach it;
                // only Cancel reaches it. Example: a release after 300 ms raises Click, which
                // cancels the token, and the 0 stays.
                var ct                  = _cts.Token;
                Dispatcher.InvokeAsync (async () =>
                {
                    await System.Threading.Tasks.Task.Delay (1000, ct);
                    if (ct.IsCancellationRequested)
                        return;
                    ViewModel.ReplaceLastInput ("+");
                }, DispatcherPriority.Normal, ct);
                break;
            default:
                ViewModel.EnterText(label);
                break;
        }
    }
    /// <summary>
    /// Any button's click cancels the pending "+" replacement and creates a fresh source for the
    /// next press, since a cancelled source cannot be reused.
    /// </summary>
    private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        _cts.Cancel ();
        _cts                            = new System.Threading.CancellationTokenSource ();
    }
    #endregion EventHandlers

    #region Fields
    private long                        _mouseDownTime;
    private System.Threading.CancellationTokenSource _cts = new ();
    #endregion Fields
}
