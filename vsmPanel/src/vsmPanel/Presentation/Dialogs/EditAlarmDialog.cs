/*
 * A modal dialog for editing an alarm's report comment, which also shows the comment history and,
 * optionally, instructions on their own tab. The caller can open it on the comments tab. A
 * property-changed callback shows or hides the instructions tab whenever ReportLogInstructions
 * changes. On load, the comment box gets focus with its text selected. OK closes with a true
 * result.
 */
namespace vsmPanel.Presentation.Dialogs
{
using System.Windows;
using vsmPanel.Lib;
using vsmPanel.Lib.Extensions;

public partial class EditAlarmDialog : Window
{
    public static readonly DependencyProperty ReportCommentProperty =
        DependencyProperty.Register("ReportComment", typeof(string), typeof(EditAlarmDialog), new UIPropertyMetadata(null));

    public static readonly DependencyProperty ReportCommentHistoryProperty =
        DependencyProperty.Register("ReportCommentHistory", typeof(string), typeof(EditAlarmDialog), new FrameworkPropertyMetadata(null));
    
    /// <summary>
    /// The callback runs only when the value changes from the null default, so if the property is
    /// never set, the instructions tab keeps the visibility declared in XAML.
    /// </summary>
    public static readonly DependencyProperty ReportLogInstructionsProperty =
        DependencyProperty.Register("ReportLogInstructions", typeof(string), typeof(EditAlarmDialog), new FrameworkPropertyMetadata(null, ReportLogInstructionsPropertyChanged));

    public EditAlarmDialog(bool isCommentsTabSelected)
    {
        InitializeComponent();
        Loaded += OnLoaded;

        // This must follow InitializeComponent, which creates commentsTab.
        if (isCommentsTabSelected)
            commentsTab.IsSelected = true;
    }

    public EditAlarmDialog() : this(false) { }

    public string ReportComment
    {
        get
        {
            return (string)GetValue(ReportCommentProperty);
        }
        set
        {
            SetValue(ReportCommentProperty, value);
        }
    }

    public string ReportCommentHistory
    {
        get
        {
            return (string)GetValue(ReportCommentHistoryProperty);
        }
        set
        {
            SetValue(ReportCommentHistoryProperty, value);
        }
    }

    public string ReportLogInstructions
    {
        get
        {
            return (string)GetValue(ReportLogInstructionsProperty);
        }
        set
        {
            SetValue(ReportLogInstructionsProperty, value);
        }
    }

    static void ReportLogInstructionsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        var dialog = (EditAlarmDialog)obj;
        // A non-string or null value goes to IsVisible as null through the `as` cast.
        if ((e.NewValue as string).IsVisible())
        {
            dialog.instructionsTab.Visibility = Visibility.Visible;
        }
        else
        {
            dialog.instructionsTab.Visibility = Visibility.Collapsed;
            // Selecting the comments tab keeps the collapsed instructions tab from staying the
            // active, now hidden, page.
            dialog.commentsTab.IsSelected = true;
        }
    }

    void OnLoaded(object sender, RoutedEventArgs e)
    {
        commentTextBox.Focus();
        // Selecting all lets typing replace the existing comment at once.
        commentTextBox.SelectAll();
    }

    void okButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
}
