/*
 * Fills the about dialog's title and version text from application resources and compile-time
 * settings, after its XAML components are loaded.
 */
using System.Windows;

namespace vsmPanel.Presentation.Dialogs
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            productText.Text = Properties.Resources.ApplicationTitle;
            versionText.Text = "Version " + CompileTimeSettings.VersionForDisplay;
        }
    }
}
