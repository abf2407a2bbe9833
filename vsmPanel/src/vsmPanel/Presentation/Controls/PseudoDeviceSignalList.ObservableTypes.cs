/*
 * Holds the small observable models the pseudo-device signal list binds to: a column with an
 * adjustable width and a fixed layer, an editable label identified by index and category, and a
 * category entry that can be selected. Each derives from ObservableObject, so its generated
 * properties raise change notifications for bindings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Dom;

namespace vsmPanel.Presentation.Controls
{
    public sealed partial class PseudoDeviceSignalListColumn(int width, SignalListLayerEntry layer) : ObservableObject
    {
        /// <summary>
        /// The int width from the primary constructor becomes the initial double Width; MaxWidth
        /// stays 0 until set.
        /// </summary>
        [ObservableProperty]
        private double _width = width;
        [ObservableProperty]
        private double _maxWidth;

        public SignalListLayerEntry Layer { get; } = layer;

        /// <summary>
        /// Yields an empty string rather than failing when the column has no layer.
        /// </summary>
        public string Text => Layer is null ? string.Empty : Layer.Name;
    }

    public sealed partial class PseudoDeviceSignalListLabel : ObservableObject
    {
        [ObservableProperty]
        private string _label;
        [ObservableProperty]
        private bool _isFocused;
        [ObservableProperty]
        private bool _isHighlighted;

        public PseudoDeviceSignalListLabel(int labelIndex, string category, string label)
        {
            // Fields are written directly, so construction raises no change notifications; a new
            // label starts unfocused and unhighlighted.
            _label = label;
            _isFocused = false;
            _isHighlighted = false;

            LabelIndex = labelIndex;
            Category = category;
        }

        public int LabelIndex { get; }

        public string Category { get; }
    }

    internal sealed partial class LabelCategoryItem : ObservableObject
    {
        [ObservableProperty]
        private bool _isSelectable;
        /// <summary>
        /// Starts true. The setter below drops writes while IsSelectable is false, so an item made
        /// unselectable keeps whatever selection it last had.
        /// </summary>
        private bool _isSelected;

        public LabelCategoryItem(string text, int labelIndex, bool isSelectable)
        {
            Text = text;
            LabelIndex = labelIndex;
            _isSelectable = isSelectable;
            _isSelected = true;
        }

        public string Text { get; }

        public int LabelIndex { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (IsSelectable)
                {
                    SetProperty(ref _isSelected, value);
                }
            }
        }
    }
}
