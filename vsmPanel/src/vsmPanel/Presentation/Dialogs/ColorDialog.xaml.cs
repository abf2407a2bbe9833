using System.Windows;
using System.Windows.Media;

namespace vsmPanel.Presentation.Dialogs
{
    /// <summary>
    /// Interaction logic for ColorDialog.xaml
    /// </summary>
    public partial class ColorDialog : Window
    {
        /// <summary>
        /// Registered for the dialog itself rather than added to the picker's property, whose
        /// callbacks cast their owner to ColorPicker; the XAML binds the picker's value to it.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color), typeof(ColorDialog),
                new FrameworkPropertyMetadata(Colors.Black));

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
