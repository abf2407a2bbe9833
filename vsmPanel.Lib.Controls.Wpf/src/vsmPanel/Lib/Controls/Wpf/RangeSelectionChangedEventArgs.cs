/*
 * Event data for a range slider's selection change. It copies the slider's SelectionBegin,
 * SelectionEnd and IsDragging when constructed, so handlers see the values from that moment.
 */
using System.Windows;

namespace vsmPanel.Lib.Controls.Wpf
{
    public class RangeSelectionChangedEventArgs : RoutedEventArgs
    {
        public long SelectionBegin { get; private set; }
        public long SelectionEnd { get; private set; }
        public bool IsDragging { get; private set; }

        internal RangeSelectionChangedEventArgs(RangeSlider slider)
        {
            SelectionBegin = slider.SelectionBegin;
            SelectionEnd = slider.SelectionEnd;
            IsDragging = slider.IsDragging;
        }
    }
}
