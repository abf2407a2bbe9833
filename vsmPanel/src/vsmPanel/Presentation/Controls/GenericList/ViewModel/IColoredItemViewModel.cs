/*
 * Base contract giving bindable items WPF foreground and background brushes plus change
 * notification.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel
{
    public interface IColoredItemViewModel : INotifyPropertyChanged
    {
        Brush Foreground { get; set; }
        Brush Background { get; set; }
    }
}
