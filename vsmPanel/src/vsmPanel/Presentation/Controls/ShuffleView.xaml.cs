/*
 * Keeps a grid of scroll viewers in step: a main viewer, a first-column viewer that follows it
 * vertically, a header viewer that follows it horizontally, and two separate scroll bars. Size
 * changes come from the host's SizeChanged or from the view model's MaxModelHeight/MaxModelWidth
 * notifications. Both go through MeasureScrollViewer, which caps the viewers, recomputes the bar
 * ranges and reports the size back to the view model. Scrolling runs from the bars, touch or mouse
 * drag into the viewers (ScrollFromBar_*), or from the main viewer into the bars and the other
 * viewers (ScrollFromView). A flag stops a bar-driven scroll from being echoed back into the bars.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using vsmPanel.Presentation.State;

namespace vsmPanel.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for ShuffleView.xaml
    /// </summary>
    public partial class ShuffleView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Receives the pointer position on button down, move and up; its IsRequestAdd after button
        /// up decides whether the click is marked handled.
        /// </summary>
        private DetectorAddPendingItemByMouse _detect;
        /// <summary>
        /// Drag-scroll helper built over both bars; it sets their values, which ScrollFromBar_*
        /// then copies into the viewers.
        /// </summary>
        private ScrollerMouseCapture _scrollerMouse;

        /// <summary>
        /// True means the main viewer's ScrollChanged came from the viewer itself.
        /// sbVertical_Scroll clears it so the resulting ScrollChanged does not write viewer offsets
        /// back into the bars. It is set back to true after every main-viewer ScrollChanged.
        /// </summary>
        private bool _isScrollVerticalEventFromViewer = true;

        public ShuffleView()
        {
            InitializeComponent();
        }

        private void _self_Loaded(object sender, RoutedEventArgs e)
        {
            // Both helpers are created on Loaded rather than in the constructor, so the mouse
            // handlers need Loaded to have run first.
            _detect = new DetectorAddPendingItemByMouse();
            _scrollerMouse = new ScrollerMouseCapture(sbHorizontal, sbVertical);

            // Takes and insert requests go through the panel's context, as every view's messages.
            if (DataContext is ShuffleViewModel { ServerProxy: RemoteServerShuffle server })
            {
                // A context is assigned only when the DataContext is a ShuffleViewModel whose
                // ServerProxy is a RemoteServerShuffle; with any other proxy nothing is set.
                server.PanelContext = PanelEvents.RaiseRequestPanelContextEvent(this);
            }
        }

        private void _self_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void _self_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing the old view model first means a replaced model no longer triggers
            // remeasuring of this view.
            if (e.OldValue is ShuffleViewModel old)
            {
                old.PropertyChanged -= Current_PropertyChanged;
            }

            if (e.NewValue is ShuffleViewModel @new)
            {
                @new.PropertyChanged += Current_PropertyChanged;
            }
        }

        private void Current_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Queued on the dispatcher, so layout sizes are read on the UI thread. The view model
            // is read again from hostShuffle.DataContext, not taken from sender.
            Dispatcher.BeginInvoke(() =>
            {
                if (hostShuffle.DataContext is ShuffleViewModel viewModel)
                {
                    switch (e.PropertyName)
                    {
                        case nameof(viewModel.MaxModelHeight):
                            // For example, a host 500 high with MaxModelHeight 300 is measured at
                            // 300 high with its actual width.
                            double h = Math.Min(hostShuffle.ActualHeight, viewModel.MaxModelHeight);

                            MeasureScrollViewer(new Size(hostShuffle.ActualWidth, h));
                            break;

                        case nameof(viewModel.MaxModelWidth):
                            double w = Math.Min(hostShuffle.ActualWidth, viewModel.MaxModelWidth);

                            MeasureScrollViewer(new Size(w, hostShuffle.ActualHeight));
                            break;
                    }
                }
            });
        }

        private void HostShuffle_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            MeasureScrollViewer(e.NewSize);
        }

        private void svScrollContainer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Bar ranges are recomputed on every scroll change because the extent or the viewport
            // may have changed with it.
            DetermineScrollParameters();

            if (_isScrollVerticalEventFromViewer)
            {
                ScrollFromView();
            }

            _isScrollVerticalEventFromViewer = true;
        }

        private void svScrollContainerFirstColumn_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Vertical scrolling of the first column drives the main viewer only while the flag is
            // true.
            if (_isScrollVerticalEventFromViewer)
            {
                // прокручивать вертикально основной фрейм
                svScrollContainer.ScrollToVerticalOffset(svScrollContainerFirstColumn.VerticalOffset);
            }
        }

        private void sbHorizontal_Scroll(object sender, ScrollEventArgs e)
        {
            ScrollFromBar_Horizontal();
        }

        private void sbVertical_Scroll(object sender, ScrollEventArgs e)
        {
            // Clearing the flag here means the main viewer's next ScrollChanged does not overwrite
            // the bar value that caused it.
            _isScrollVerticalEventFromViewer = false;

            // прокручивать основной фрейм по вертикали
            ScrollFromBar_Vertical();
        }

        private void svScrollContainer_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // The drag translation is subtracted from the offset: dragging down by 20 at offset
            // 100 gives 80. Assigning through the bars clamps the value into 0..Maximum before it
            // reaches the viewers.
            double horisontalOffset = svScrollContainer.HorizontalOffset - e.DeltaManipulation.Translation.X;
            double verticalOffset = svScrollContainer.VerticalOffset - e.DeltaManipulation.Translation.Y;

            sbHorizontal.Value = horisontalOffset;
            sbVertical.Value = verticalOffset;

            ScrollFromBar_Horizontal();
            ScrollFromBar_Vertical();
        }

        private void svScrollContainer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Nothing is done unless a drag was started by a left button press.
            if (_scrollerMouse.ScrollStarted)
            {
                var position = e.GetPosition(svScrollContainer);

                _detect.MouseMove(position);

                // The viewers move only when the helper reports that it changed the bar values.
                if (_scrollerMouse.MouseMove(e, svScrollContainer))
                {
                    ScrollFromBar_Horizontal();
                    ScrollFromBar_Vertical();
                }
            }
        }

        private void svScrollContainer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _scrollerMouse.MouseLeftButtonDown(e, svScrollContainer);
            // The detector takes the position the scroller just recorded, so the scroller call has
            // to come first.
            _detect.MouseDown(_scrollerMouse.LastPosition);
        }

        private void svScrollContainer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Результат выделения или перемещения
            ResetPosition();

            var position = e.GetPosition(svScrollContainer);

            _detect.MouseUp(position);

            // Unless the detector asks for an add, the release is marked handled, so the content
            // under the pointer does not get it.
            if (!_detect.IsRequestAdd)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Example: height 600 with MaxHeight 500, header 40, footer 30 and scroll-bar row 17 gives
        /// 500-87 = 413. Width 800 with MaxWidth 1000, first column 150 and scroll-bar column 17
        /// gives 633. Negative results become 0.
        /// </summary>
        private void MeasureScrollViewer(Size size)
        {
            // Устанавливается фактическая высота, с учетом того, что она может быть меньше указанной
            double actualHeight = Math.Max(
                (size.Height > hostShuffle.MaxHeight ? hostShuffle.MaxHeight : size.Height)
                - rowHeader.ActualHeight
                - rowFooter.ActualHeight
                - rowScrollBar.ActualHeight,
                0
            );

            svScrollContainerFirstColumn.MaxHeight = actualHeight;
            svScrollContainer.MaxHeight = actualHeight;

            // Устанавливается фактическая ширина, с учетом того, что она может быть меньше указанной
            double actualWidth = Math.Max(
                (
                    (size.Width > hostShuffle.MaxWidth ? hostShuffle.MaxWidth : size.Width)
                    - columnFirst.ActualWidth
                    - columnScrollBar.ActualWidth
                ), 0);

            svScrollContainer.MaxWidth = actualWidth;
            svScrollContainerHeader.MaxWidth = actualWidth;

            DetermineScrollParameters();

            // The view model receives the requested size, not the capped viewer size.
            if (hostShuffle.DataContext is ShuffleViewModel shuffle)
            {
                shuffle.SetActualSize(size.Width, size.Height);
            }
        }

        /// <summary>
        /// One bar value sets both the body offset and the column header offset.
        /// </summary>
        private void ScrollFromBar_Horizontal()
        {
            svScrollContainer.ScrollToHorizontalOffset(sbHorizontal.Value);
            svScrollContainerHeader.ScrollToHorizontalOffset(sbHorizontal.Value);
        }

        private void ScrollFromBar_Vertical()
        {
            svScrollContainer.ScrollToVerticalOffset(sbVertical.Value);
            svScrollContainerFirstColumn.ScrollToVerticalOffset(sbVertical.Value);
        }

        /// <summary>
        /// This is the reverse path: the main viewer's offsets are written into the bars and
        /// mirrored into the first column and the header.
        /// </summary>
        private void ScrollFromView()
        {
            double horizontalOffsetView = svScrollContainer.HorizontalOffset;
            double verticalOffsetView = svScrollContainer.VerticalOffset;

            sbHorizontal.Value = horizontalOffsetView;
            sbVertical.Value = verticalOffsetView;

            svScrollContainerFirstColumn.ScrollToVerticalOffset(verticalOffsetView);
            svScrollContainerHeader.ScrollToHorizontalOffset(horizontalOffsetView);
        }

        /// <summary>
        /// Maximum equals the scrollable extent, so bar values map one-to-one to viewer offsets,
        /// and one page equals the viewport. Hidden, not Collapsed, keeps the bar's layout space
        /// when it is disabled.
        /// </summary>
        private void DetermineScrollParameters()
        {
            // Горизонтальный скроллер
            sbHorizontal.Minimum = 0;
            sbHorizontal.Maximum = svScrollContainer.ScrollableWidth;
            sbHorizontal.Track.ViewportSize = svScrollContainer.ViewportWidth;
            sbHorizontal.SmallChange = 1;
            sbHorizontal.LargeChange = svScrollContainer.ViewportWidth;
            sbHorizontal.Visibility = sbHorizontal.IsEnabled ? Visibility.Visible : Visibility.Hidden;

            // Вертикальный скроллер
            sbVertical.Minimum = 0;
            sbVertical.Maximum = svScrollContainer.ScrollableHeight;
            sbVertical.Track.ViewportSize = svScrollContainer.ViewportHeight;
            sbVertical.SmallChange = 1;
            sbVertical.LargeChange = svScrollContainer.ViewportHeight;
            sbVertical.Visibility = sbVertical.IsEnabled ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Releasing the button ends any drag, so later moves do not scroll.
        /// </summary>
        private void ResetPosition()
        {
            _scrollerMouse.Reset();
        }
    }
}
