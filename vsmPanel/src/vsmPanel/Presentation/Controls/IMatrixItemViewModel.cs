using System.Windows.Media;

namespace vsmPanel.Presentation.Controls
{
    public interface IMatrixItemViewModel
    {
        /// <summary>
        /// Intersection color
        /// </summary>
        Brush Brush { get; }

        /// <summary>
        /// Intersection row, logically and visually
        /// </summary>
        int? X { get; }

        /// <summary>
        /// Intersection column, logically and visually
        /// </summary>
        int? Y { get; }

        /// <summary>
        /// True: valid intersection. False: Intersection out of range.
        /// </summary>
        bool IsValid { get; }
    }
}
