using System.Windows;
using System.Windows.Media;
using vsmPanel.Lib.Controls.Wpf.ColorPicker;

namespace vsmPanel.Presentation.Dialogs
{
    /// <summary>
    /// Interaction logic for ColorDialog.xaml
    /// </summary>
    public partial class ColorDialog : Window
    {
        /// <summary>
        /// AddOwner reuses the picker's property, so this dialog shares its identifier and bindings
        /// between them stay the same kind of value.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            ColorPicker.SelectedColorProperty.AddOwner(typeof(ColorDialog));

        public ColorDialog()
        {
            this.InitializeComponent();
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and ShowDialog then
            // returns true.
            DialogResult = true;
        }
    }
}
