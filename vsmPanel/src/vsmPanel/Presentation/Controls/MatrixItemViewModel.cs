/*
 * Holds one cell of the matrix: a column X, a row Y and a signal state, colored through its parent
 * matrix. The cell counts as valid only after ConfirmValid has been called and once position and
 * state are all set.
 */
using static vsmPanel.Dom.ShuffleViewPageItem;

namespace vsmPanel.Presentation.Controls
{
    public class MatrixItemViewModel : IMatrixItemViewModel
    {
        private bool _valid;

        public MatrixItemViewModel()
        {
            _valid = false;
        }

        /// <summary>
        /// Falls back to gray whenever there is no parent or no state.
        /// </summary>
        public System.Windows.Media.Brush Brush => Parent != null && State != null ? 
            Parent.GetBrushByState(State.Value) : System.Windows.Media.Brushes.Gray;

        public int? X { get; private set; }

        public int? Y { get; private set; }

        public bool IsValid => _valid && X != null && Y != null && State != null;
        public SignalState? State { get; set; }
        public MatrixViewModel? Parent { get; set; }

        /// <summary>
        /// Position can only change through this method.
        /// </summary>
        public void SetPosition(int? x, int? y)
        {
            X = x;
            Y = y;
        }

        public void ConfirmValid()
        {
            _valid = true;
        }
    }
}
