/*
 * Code-behind for a test window: the constructor only loads the XAML, and the Loaded handler does
 * nothing.
 */
using System.Windows;

namespace vsmPanel.Presentation.Test
{
    /// <summary>
    /// Interaction logic for TestGenericListWindow.xaml
    /// </summary>
    public partial class TestGenericListWindow : Window
    {
        public TestGenericListWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           
        }
    }
}
