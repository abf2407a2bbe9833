/*
 * Top-left corner contract: targets name, adjustable first column width, and bool-returning Expand
 * and Collapse.
 */
using System.ComponentModel;

namespace vsmPanel.Presentation.Controls
{
    public interface ITopLeftViewModel : INotifyPropertyChanged
    {
        string TargetsName { get; }
        double FirstColumnWidth { get; set; }
        bool Expand();
        bool Collapse();
    }
}
