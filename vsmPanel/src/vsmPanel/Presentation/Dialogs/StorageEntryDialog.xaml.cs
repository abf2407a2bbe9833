/*
 * Asks for a name for a storage entry: on load the name box is selected and focused, OK is enabled
 * only while the IsVisible extension accepts the text, and OK closes the dialog with a true
 * result.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using vsmPanel.Properties;
using vsmPanel.Lib.Extensions;

namespace vsmPanel.Presentation.Dialogs
{
    /// <summary>
    /// Interaction logic for StorageEntryDialog.xaml
    /// </summary>
    public partial class StorageEntryDialog : Window
    {
        public static readonly DependencyProperty EntryNameProperty =
        DependencyProperty.Register("EntryName", typeof(string), typeof(StorageEntryDialog),
            new FrameworkPropertyMetadata(null));

        public string EntryName
        {
            get { return (string)GetValue(EntryNameProperty); }
            set { SetValue(EntryNameProperty, value); }
        }

        public StorageEntryDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The text is selected before focusing, so the first keystroke replaces any preset
            // name.
            nameTextBox.SelectAll();
            nameTextBox.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it, and ShowDialog
            // returns true.
            DialogResult = true;
        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            okButton.IsEnabled = nameTextBox.Text.IsVisible();
        }
    }

}
