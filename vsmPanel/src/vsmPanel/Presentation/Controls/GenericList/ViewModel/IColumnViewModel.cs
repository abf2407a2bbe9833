/*
 * Bindable column with identifier, display index, width, title, and flags for read-only, image and
 * string content.
 */
using System;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel
{
    public interface IColumnViewModel : IColoredItemViewModel
    {
        int Id { get; }
        int Index { get; }
        double Width { get; }
        string Title { get; }
        bool IsReadOnly { get; }
        bool IsImage { get; }
        bool IsString { get; }
    }
}
