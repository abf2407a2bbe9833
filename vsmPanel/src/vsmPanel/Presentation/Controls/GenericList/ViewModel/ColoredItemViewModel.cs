/*
 * Base for list view models that need background and foreground brushes. The generated observable
 * Background and Foreground properties notify bindings, and setting a ColorArgb property rebuilds
 * the matching brush.
 */
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel
{
    public partial class ColoredItemViewModel : ObservableObject
    {
        private ColorArgb _backgroundColor;

        private ColorArgb _foregroundColor;

        [ObservableProperty] private Brush _background;
        [ObservableProperty] private Brush _foreground;

        /// <summary>
        /// These defaults apply until a derived constructor sets a colour or clears the brush.
        /// </summary>
        public ColoredItemViewModel()
        {
            _background = Brushes.White;
            _foreground = Brushes.Black;
        }

        public ColorArgb BackgroundColor
        {
            get { return _backgroundColor; }
            // Only this setter updates the brush; setting Background directly leaves
            // _backgroundColor as it was.
            set
            {
                _backgroundColor = value;
                Background = BrushFactory.CreateSolidColorBrush(_backgroundColor);
            }
        }

        public ColorArgb ForegroundColor
        {
            get { return _foregroundColor; }
            set
            {
                _foregroundColor = value;
                Foreground = BrushFactory.CreateSolidColorBrush(_foregroundColor);
            }
        }
    }
}
