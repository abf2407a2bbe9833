/*
 * Exposes a column count with change notification for bound views.
 */
using System.ComponentModel;

namespace vsmPanel.Presentation.Controls
{
    public interface ICountColumnViewModel : INotifyPropertyChanged
    {
        int CountColumn { get; }
    }
}
