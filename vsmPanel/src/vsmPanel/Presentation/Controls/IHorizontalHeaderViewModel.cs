/*
 * Header contract exposing all column titles plus the subset inside the viewport;
 * ForEachTitleViewport takes a callback receiving a double, a column view model and an int.
 */
using System;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.Presentation.Controls
{
    public interface IHorizontalHeaderViewModel : ICountColumnViewModel
    {
        double RenderViewportWidth { get; }
        IColumnViewModel[] Titles { get; }
        IColumnViewModel[] TitlesViewport { get; }
        int CountColumnViewport { get; }
        double TitlesViewportWidth { get; }
        void ForEachTitleViewport(Action<double, IColumnViewModel, int> action);
    }
}
