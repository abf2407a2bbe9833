/*
 * Modal dialog that asks for the file name to export user settings to, binding its controls to
 * itself through DataContext and suggesting a default name. Show reports success only when the
 * export button closed the dialog.
 */
using System.Windows;

namespace vsmPanel.Presentation.Dialogs;

public partial class ExportUserSettingsDialog : Window
{
    public static readonly DependencyProperty OutputFilenameProperty =
        DependencyProperty.Register(
            nameof(OutputFilename),
            typeof(string),
            typeof(ExportUserSettingsDialog),
            new FrameworkPropertyMetadata("vsmPanel.Settings.Overrides.IGNORE.json"));
    
    public string OutputFilename
    {
        get => GetValue(OutputFilenameProperty) as string;
        set => SetValue(OutputFilenameProperty, value);
    }

    public static bool Show(Window owner, out string filename)
    {
        var dlg = new ExportUserSettingsDialog(owner);

        // Both buttons close the dialog with a true result, so this flag is what tells export
        // apart from cancel.
        if (dlg.ShowDialog() == true && dlg.WasExportButtonClicked)
        {
            filename = dlg.OutputFilename;
            return true;
        }

        filename = null;
        return false;
    }

    private ExportUserSettingsDialog(Window owner)
    {
        DataContext = this;
        
        InitializeComponent();

        Owner = owner;
    }

    #region controller

    private bool WasExportButtonClicked { get; set; }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void Export_Click(object sender, RoutedEventArgs e)
    {
        WasExportButtonClicked = true;
        DialogResult = true;
    }

    #endregion
}
