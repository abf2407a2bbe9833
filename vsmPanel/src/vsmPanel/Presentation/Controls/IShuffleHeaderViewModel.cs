/*
 * Header contract yielding hierarchical names with widths and computing a minimum base column
 * width.
 */
using System.Collections.Generic;

namespace vsmPanel.Presentation.Controls
{
    public interface IShuffleHeaderViewModel : ICountColumnViewModel
    {
        IEnumerable<TitleWidth<string>> GetHierarchicalNames();
        double DetermineMinBaseColumnWindth(IEnumerable<TitleWidth<double>> titleItemArray);
    }
}
