/*
 * Footer contract reporting pending changes and offering Take and Undo.
 */
using System.ComponentModel;

namespace vsmPanel.Presentation.Controls
{
    public interface IFooterViewModel : INotifyPropertyChanged
    {
        bool IsPendingChanges { get; }
        void Take();
        void Undo();
    }
}
