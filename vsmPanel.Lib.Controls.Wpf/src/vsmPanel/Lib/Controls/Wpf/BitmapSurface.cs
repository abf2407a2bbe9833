/*
 * Shows a pixel buffer through a templated Image and lets outside code draw into it by handling
 * the bubbling Paint event. Each Paint call receives the locked back buffer wrapped as a
 * RenderBitmap, a clip rectangle and a hint giving the cause of the repaint. The buffer is a
 * Bgra32 WriteableBitmap sized in device pixels from the container part. When the container
 * resizes, a new buffer replaces the old one, by default keeping the overlapping pixels and
 * requesting only the new strips. Changing HorizontalOffset or VerticalOffset shifts the pixels
 * already drawn and requests only a band around the exposed area, and the View/World helpers add
 * or subtract the same offsets. ViewportSize mirrors the buffer size and raises
 * ViewportSizeChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using vsmPanel.Lib.Base;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Lib.Controls.Wpf
{
    public class BitmapSurface : Control
    {
        #region Public

        /// <summary>
        /// Carries, for one Paint call, the surface wrapped as a RenderBitmap, the buffer-pixel
        /// rectangle to redraw and the RedrawHint naming the cause: Manual, SizeChanged,
        /// HeightChanged, WidthChanged, VerticalOffsetChanged or HorizontalOffsetChanged.
        /// </summary>
        public class PaintRoutedEventArgs : RoutedEventArgs
        {
            public PaintRoutedEventArgs(
                RoutedEvent routedEvent, object source, RenderBitmap bitmap, IntegerRect clipRect, RedrawHint hint)
                : base(routedEvent, source)
            {
                Bitmap = bitmap;
                ClipRect = clipRect;
                Hint = hint;
            }

            /// <summary>
            /// Wraps the buffer only while the handler runs: the raising code disposes it and
            /// unlocks the WriteableBitmap right after the event returns, so it should not be kept
            /// beyond the handler.
            /// </summary>
            public RenderBitmap Bitmap { get; private set; }
            /// <summary>
            /// In buffer (view) pixels, not world coordinates; after a scroll the rectangle can
            /// extend beyond the buffer edges, as traced in the offset handlers.
            /// </summary>
            public IntegerRect ClipRect { get; private set; }
            public RedrawHint Hint { get; private set; }
        }

        public delegate void PaintRoutedEventHandler(object sender, PaintRoutedEventArgs e);

        /// <summary>
        /// Handlers draw into e.Bitmap within e.ClipRect; every handler on the bubbling route draws
        /// into the same locked buffer in turn.
        /// </summary>
        public event PaintRoutedEventHandler Paint
        {
            add { AddHandler(PaintEvent, value); }
            remove { RemoveHandler(PaintEvent, value); }
        }

        // Raises the Paint event.
        void RaisePaintEvent(RenderBitmap bitmap, IntegerRect clipRect, RedrawHint hint)
        {
            PaintRoutedEventArgs args =
                new PaintRoutedEventArgs(PaintEvent, this, bitmap, clipRect, hint);
            RaiseEvent(args);
        }

        /// <summary>
        /// Raised from the ViewportSize property callback, so it fires only when SetBuffer assigns
        /// a size different from the current one.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<IntegerSize> ViewportSizeChanged
        {
            add { AddHandler(ViewportSizeChangedEvent, value); }
            remove { RemoveHandler(ViewportSizeChangedEvent, value); }
        }

        // Raises the ViewportSizeChanged event.
        void RaiseViewportSizeChangedEvent(IntegerSize oldValue, IntegerSize newValue)
        {
            RoutedPropertyChangedEventArgs<IntegerSize> args =
                new RoutedPropertyChangedEventArgs<IntegerSize>(oldValue, newValue);
            args.RoutedEvent = ViewportSizeChangedEvent;
            args.Source = this;
            RaiseEvent(args);
        }

        /// <summary>
        /// Scroll position in pixels, added to view coordinates to get world coordinates; each
        /// change shifts the existing rows and requests the exposed ones through
        /// OnVerticalOffsetChanged.
        /// </summary>
        public int VerticalOffset
        {
            get { return (int)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        public int HorizontalOffset
        {
            get { return (int)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        /// <summary>
        /// Pixel size of the current buffer, or IntegerSize.Zero when there is none; only SetBuffer
        /// writes it, through the private key.
        /// </summary>
        public IntegerSize ViewportSize
        {
            get { return (IntegerSize)GetValue(ViewportSizeProperty); }
            private set { SetValue(ViewportSizePropertyKey, value); }
        }

        /// <summary>
        /// When true (the default), areas about to be repainted are first filled with transparent
        /// pixels, so handlers that draw only part of the clip leave transparency instead of stale
        /// pixels.
        /// </summary>
        public bool IsClearBackgroundEnabled
        {
            get { return (bool)GetValue(IsClearBackgroundEnabledProperty); }
            set { SetValue(IsClearBackgroundEnabledProperty, value); }
        }

        /// <summary>
        /// When true (the default), a resize copies the old buffer's overlap into the new one and
        /// paints only the added strips; when false, the whole new buffer is painted with
        /// RedrawHint.SizeChanged.
        /// </summary>
        public bool IsDifferentialResizeEnabled
        {
            get { return (bool)GetValue(IsDifferentialResizeEnabledProperty); }
            set { SetValue(IsDifferentialResizeEnabledProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Unhook the previous container before fetching the new parts, so a re-applied
            // template does not leave a handler on an element that is no longer shown.
            if (_imageContainer != null)
            {
                _imageContainer.SizeChanged -= imageContainer_SizeChanged;
            }

            _image = GetTemplateChild("PART_Image") as Image;
            _imageContainer = GetTemplateChild("PART_ImageContainer") as FrameworkElement;

            if (_imageContainer != null)
            {
                _imageContainer.SizeChanged += imageContainer_SizeChanged;
            }

            // A buffer is built only when the Image part exists. If the container has no size yet,
            // CreateBuffer yields null and ViewportSize becomes zero; the first SizeChanged then
            // creates the buffer and paints it through Invalidate.
            if (_image != null)
            {
                SetBuffer(CreateBuffer());
            }
        }

        /// <summary>
        /// Repaints the whole buffer with RedrawHint.Manual; does nothing until a buffer exists.
        /// </summary>
        public void Invalidate()
        {
            if (_buffer != null)
            {
                Invalidate(new IntegerRect(0, 0, _buffer.PixelWidth, _buffer.PixelHeight));
            }
        }

        /// <summary>
        /// clipRect is in buffer pixels, so world coordinates need WorldToView first.
        /// </summary>
        public void Invalidate(IntegerRect clipRect)
        {
            Invalidate(clipRect, RedrawHint.Manual);
        }

        #endregion Public

        #region Mapping of coordinates

        /// <summary>
        /// View coordinates are buffer pixels and world coordinates add the scroll offsets: with
        /// HorizontalOffset 40, view x 10 maps to world x 50. The rectangle overloads move the
        /// position and keep the size.
        /// </summary>
        public int ViewToWorldX(int x)
        {
            return x + HorizontalOffset;
        }

        public int ViewToWorldY(int y)
        {
            return y + VerticalOffset;
        }

        public Int32Rect ViewToWorld(Int32Rect rect)
        {
            return new Int32Rect(rect.X + HorizontalOffset, rect.Y + VerticalOffset,
                rect.Width, rect.Height);
        }

        public IntegerRect ViewToWorld(IntegerRect rect)
        {
            return IntegerRect.Offset(rect, HorizontalOffset, VerticalOffset);
        }

        public IntegerPoint ViewToWorld(int x, int y)
        {
            return new IntegerPoint(x + HorizontalOffset, y + VerticalOffset);
        }

        public IntegerPoint ViewToWorld(IntegerPoint point)
        {
            return new IntegerPoint(
                point.X + HorizontalOffset, point.Y + VerticalOffset);
        }

        /// <summary>
        /// Inverse of ViewToWorldX: with HorizontalOffset 40, world x 50 maps back to view x 10;
        /// the result is negative or past the buffer for points off screen.
        /// </summary>
        public int WorldToViewX(int x)
        {
            return x - HorizontalOffset;
        }

        public int WorldToViewY(int y)
        {
            return y - VerticalOffset;
        }

        public Int32Rect WorldToView(Int32Rect rect)
        {
            return new Int32Rect(rect.X - HorizontalOffset, rect.Y - VerticalOffset,
                rect.Width, rect.Height);
        }

        public IntegerRect WorldToView(IntegerRect rect)
        {
            return IntegerRect.Offset(rect, -HorizontalOffset, -VerticalOffset);
        }

        public IntegerPoint WorldToView(int x, int y)
        {
            return new IntegerPoint(x - HorizontalOffset, y - VerticalOffset);
        }

        public IntegerPoint WorldToView(IntegerPoint point)
        {
            return new IntegerPoint(
                point.X - HorizontalOffset, point.Y - VerticalOffset);
        }

        #endregion Mapping of coordinates

        #region Private

        static BitmapSurface()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BitmapSurface), new FrameworkPropertyMetadata(typeof(BitmapSurface)));
        }

        /// <summary>
        /// Returns null when there is no container part or it has no area yet; callers treat null
        /// as having no buffer.
        /// </summary>
        WriteableBitmap CreateBuffer()
        {
            if (_imageContainer != null)
            {
                Size actualSize = _imageContainer.RenderSize;
                if (actualSize.Width > 0.0f && actualSize.Height > 0.0f)
                {
                    // RenderSize is in device-independent units; the composition target's device
                    // transform turns it into physical pixels so the bitmap maps one to one onto
                    // the screen. At 150% scaling, a 200 x 100 container gives a 300 x 150 bitmap.
                    PresentationSource source = PresentationSource.FromVisual(_image);
                    Point leftTop = source.CompositionTarget.TransformToDevice.Transform(new Point(0.0f, 0.0f));
                    Point rightBottom = source.CompositionTarget.TransformToDevice.Transform(
                        new Point(actualSize.Width, actualSize.Height));

                    // Rounding can give 0 for a container only a fraction of a pixel wide or tall,
                    // so each side is clamped to at least one pixel.
                    int width = (int)Math.Max(1.0, Math.Round(rightBottom.X - leftTop.X));
                    int height = (int)Math.Max(1.0f, Math.Round(rightBottom.Y - leftTop.Y));
                    // Bgra32 carries alpha, so the transparent fills used before painting show
                    // whatever lies behind the Image.
                    return new WriteableBitmap(width, height, 96.0, 96.0, PixelFormats.Bgra32, null);
                }
            }
            return null;
        }

        /// <summary>
        /// Installs a buffer, or null, as both the field that painting uses and the Image source,
        /// then publishes its pixel size through ViewportSize.
        /// </summary>
        void SetBuffer(WriteableBitmap newBuffer)
        {
            _buffer = newBuffer;
            if (_image != null)
            {
                _image.Source = newBuffer;
            }
            if (newBuffer != null)
            {
                ViewportSize = new IntegerSize(newBuffer.PixelWidth, newBuffer.PixelHeight);
            }
            else
            {
                ViewportSize = IntegerSize.Zero;
            }
        }

        /// <summary>
        /// Wraps the locked back buffer so Paint handlers draw straight into it, then marks the
        /// clip rectangle dirty so WPF presents it. The background clear covers only the clip, the
        /// area the Paint handlers redraw.
        /// </summary>
        void Invalidate(IntegerRect clipRect, RedrawHint hint)
        {
            // Without a buffer there is nothing to draw into, and the request is dropped.
            if (_buffer != null)
            {
                try
                {
                    // Lock reserves the back buffer for writing; nothing reaches the screen until
                    // Unlock in the finally block.
                    _buffer.Lock();
                    using (RenderBitmap bitmap =
                        RenderBitmap.Create(_buffer.BackBuffer, _buffer.PixelWidth, _buffer.PixelHeight))
                    {
                        if (IsClearBackgroundEnabled)
                        {
                            bitmap.FillRectangle(clipRect, ColorArgb.Transparent);
                        }
                        RaisePaintEvent(bitmap, clipRect, hint);
                    }
                    // AddDirtyRect accepts only rectangles inside the bitmap; an out-of-range clip
                    // throws into the empty catch, so those pixels are drawn but not marked dirty.
                    _buffer.AddDirtyRect(new Int32Rect(clipRect.X, clipRect.Y, clipRect.Width, clipRect.Height));
                }
                catch (ArgumentOutOfRangeException)
                {
                }
                finally
                {
                    // Runs even after an exception, so this method does not leave the bitmap
                    // locked.
                    _buffer.Unlock();
                }
            }
        }

        /// <summary>
        /// Rebuilds the buffer at the container's new device-pixel size. With an old buffer
        /// present, painting happens here on the new bitmap before it is installed; with none, the
        /// new buffer is installed and then fully repainted through Invalidate.
        /// </summary>
        void imageContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_image != null)
            {
                WriteableBitmap newBuffer = CreateBuffer();
                if (newBuffer != null)
                {
                    // Stays true only when there was no previous buffer, which is the first-size
                    // case.
                    bool mustRepaint = true;
                    if (_buffer != null)
                    {
                        // Both bitmaps are locked so their back buffers can be read and written
                        // directly.
                        newBuffer.Lock();
                        _buffer.Lock();

                        IntegerRect newBitmapRect = new IntegerRect(
                            0, 0, newBuffer.PixelWidth, newBuffer.PixelHeight);

                        if (IsDifferentialResizeEnabled)
                        {
                            IntegerRect oldBitmapRect = new IntegerRect(
                                0, 0, _buffer.PixelWidth, _buffer.PixelHeight);

                            using (RenderBitmap newBitmap = RenderBitmap.Create(
                                newBuffer.BackBuffer, newBitmapRect.Width, newBitmapRect.Height))
                            using (RenderBitmap oldBitmap = RenderBitmap.Create(
                                _buffer.BackBuffer, oldBitmapRect.Width, oldBitmapRect.Height))
                            {
                                // Copy the overlapping top-left region to the same position:
                                // growing from 200 x 100 to 250 x 150 copies (0,0,200,100), and
                                // shrinking copies only what still fits, with no Paint call.
                                IntegerRect intersectRect = IntegerRect.Intersect(newBitmapRect, oldBitmapRect);
                                newBitmap.Blit(intersectRect.X, intersectRect.Y,
                                    oldBitmap, intersectRect);
                                // Taller: request the strip below the old bottom edge across the
                                // full new width; for 200 x 100 to 250 x 150 this is
                                // (0,100,250,50).
                                if (newBitmapRect.Height > oldBitmapRect.Height)
                                {
                                    IntegerRect paintArea = new IntegerRect(
                                        newBitmapRect.X, oldBitmapRect.Bottom,
                                        newBitmapRect.Width, newBitmapRect.Bottom - oldBitmapRect.Bottom);

                                    RaisePaintEvent(newBitmap, paintArea, RedrawHint.HeightChanged);
                                }
                                // Wider: request the strip right of the old right edge over the
                                // full new height, (200,0,50,150) in the same example, so both
                                // calls include the bottom-right corner.
                                if (newBitmapRect.Width > oldBitmapRect.Width)
                                {
                                    IntegerRect paintArea = new IntegerRect(
                                        oldBitmapRect.Right, newBitmapRect.Y,
                                        newBitmapRect.Right - oldBitmapRect.Right, newBitmapRect.Height);

                                    RaisePaintEvent(newBitmap, paintArea, RedrawHint.WidthChanged);
                                }
                            }
                            _buffer.Unlock();
                        }
                        else
                        {
                            // Without differential resize, the whole new bitmap goes to Paint as
                            // one SizeChanged request, without the transparent fill the other
                            // paths apply.
                            using (RenderBitmap newBitmap = RenderBitmap.Create(
                                newBuffer.BackBuffer, newBitmapRect.Width, newBitmapRect.Height))
                            {
                                RaisePaintEvent(newBitmap, newBitmapRect, RedrawHint.SizeChanged);
                            }
                        }

                        // The whole new bitmap is marked dirty because it is about to be shown for
                        // the first time.
                        newBuffer.AddDirtyRect(new Int32Rect(0, 0, newBuffer.PixelWidth, newBuffer.PixelHeight));
                        newBuffer.Unlock();

                        mustRepaint = false; //painted inside
                    }
                    // ViewportSize and ViewportSizeChanged update only after the Paint calls
                    // above, so handlers running during a resize still read the old ViewportSize.
                    SetBuffer(newBuffer);
                    if (mustRepaint)
                    {
                        Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls the buffer contents vertically by the offset change. Small moves shift the rows
        /// already drawn with MoveBits and ask Paint for a band around the exposed rows; moves of a
        /// third of the height or more repaint everything.
        /// </summary>
        void OnVerticalOffsetChanged(int newValue, int oldValue)
        {
            if (_buffer != null)
            {
                _buffer.Lock();

                int width = _buffer.PixelWidth;
                int height = _buffer.PixelHeight;
                // Only the size of the move matters here; the direction chooses the branch below.
                int delta = Math.Abs(newValue - oldValue);

                using (RenderBitmap bitmap = RenderBitmap.Create(_buffer.BackBuffer, width, height))
                {
                    // Integer threshold: with height 300, any delta of 100 or more repaints
                    // everything; with a height under 3, the threshold is 0 and every change
                    // repaints everything.
                    if (delta >= height / 3)
                    {
                        IntegerRect paintRect = new IntegerRect(0, 0, width, height);
                        if (IsClearBackgroundEnabled)
                        {
                            bitmap.FillRectangle(0, 0, paintRect.Right, paintRect.Bottom, ColorArgb.Transparent);
                        }
                        RaisePaintEvent(bitmap, paintRect, RedrawHint.VerticalOffsetChanged);
                    }
                    else if (newValue > oldValue)
                    {
                        // Offset grew, so the content moves up: with height 300 and delta 50, rows
                        // 50..299 move to 0..249 and rows 250..299 are exposed.
                        IntegerRect src = new IntegerRect(0, delta, width, height - delta);
                        IntegerRect dst = new IntegerRect(0, 0, width, src.Height);
                        bitmap.MoveBits(dst.X, dst.Y, src);
                        if (IsClearBackgroundEnabled)
                        {
                            bitmap.FillRectangle(0, dst.Bottom, dst.Right, dst.Bottom + delta, ColorArgb.Transparent);
                        }
                        // The band starts one delta above the exposed rows and is three deltas
                        // tall: (0,200,width,150) in that example, rows 200..349, which extends
                        // beyond the 300-row buffer.
                        IntegerRect paintRect = new IntegerRect(0, dst.Bottom - delta, dst.Right, delta * 3);
                        RaisePaintEvent(bitmap, paintRect, RedrawHint.VerticalOffsetChanged);
                    }
                    else
                    {
                        // Offset shrank, so the content moves down: with height 300 and delta 50,
                        // rows 0..249 go to 50..299 and rows 0..49 are exposed.
                        IntegerRect src = new IntegerRect(0, 0, width, height - delta);
                        IntegerRect dst = new IntegerRect(0, delta, src.Width, src.Height);
                        bitmap.MoveBits(dst.TopLeft, src);
                        if (IsClearBackgroundEnabled)
                        {
                            bitmap.FillRectangle(0, 0, dst.Right, delta, ColorArgb.Transparent);
                        }
                        // The band covers rows 0 up to three deltas, 0..149 in that example, which
                        // overlaps rows that are already valid.
                        IntegerRect paintRect = new IntegerRect(0, 0, dst.Right, delta * 3);
                        RaisePaintEvent(bitmap, paintRect, RedrawHint.VerticalOffsetChanged);
                    }
                }

                // Every pixel may have moved, so the full buffer is marked dirty.
                _buffer.AddDirtyRect(new Int32Rect(0, 0, width, height));
                _buffer.Unlock();
            }
        }

        /// <summary>
        /// Horizontal counterpart of OnVerticalOffsetChanged, working on width and columns.
        /// </summary>
        void OnHorizontalOffsetChanged(int newValue, int oldValue)
        {
            if (_buffer != null)
            {
                _buffer.Lock();

                int width = _buffer.PixelWidth;
                int height = _buffer.PixelHeight;
                int delta = Math.Abs(newValue - oldValue);

                using (RenderBitmap bitmap = RenderBitmap.Create(_buffer.BackBuffer, width, height))
                {
                    // With width 300, a delta of 100 or more repaints every column; this branch
                    // passes the full rectangle without filling it with transparency first.
                    if (delta >= width / 3)
                    {
                        IntegerRect paintRect = new IntegerRect(0, 0, width, height);
                        RaisePaintEvent(bitmap, paintRect, RedrawHint.HorizontalOffsetChanged);
                    }
                    else if (newValue > oldValue)
                    {
                        // Offset grew: with width 300 and delta 50, columns 50..299 shift to
                        // 0..249 and columns 250..299 are exposed.
                        IntegerRect src = new IntegerRect(delta, 0, width - delta, height);
                        IntegerRect dst = new IntegerRect(0, 0, src.Width, src.Height);
                        bitmap.MoveBits(dst.TopLeft, src);
                        if (IsClearBackgroundEnabled)
                        {
                            bitmap.FillRectangle(dst.Right, 0, dst.Right + delta, dst.Bottom, ColorArgb.Transparent);
                        }
                        // Requests columns 200..349, starting one delta left of the exposed
                        // columns and three deltas wide.
                        IntegerRect paintRect = new IntegerRect(dst.Right - delta, dst.Y, delta * 3, dst.Height);
                        RaisePaintEvent(bitmap, paintRect, RedrawHint.HorizontalOffsetChanged);
                    }
                    else
                    {
                        IntegerRect src = new IntegerRect(0, 0, width - delta, height);
                        IntegerRect dst = new IntegerRect(delta, 0, src.Width, src.Height);
                        bitmap.MoveBits(dst.TopLeft, src);
                        if (IsClearBackgroundEnabled)
                        {
                            bitmap.FillRectangle(0, 0, delta, dst.Bottom, ColorArgb.Transparent);
                        }
                        // Offset shrank: columns 0..49 are exposed, and the request spans columns
                        // 0..149.
                        IntegerRect paintRect = new IntegerRect(0, dst.Y, delta * 3, dst.Height);
                        RaisePaintEvent(bitmap, paintRect, RedrawHint.HorizontalOffsetChanged);
                    }
                }

                _buffer.AddDirtyRect(new Int32Rect(0, 0, width, height));
                _buffer.Unlock();
            }
        }

        /// <summary>
        /// Template parts found in OnApplyTemplate; either is null when the template lacks it, and
        /// callers check before use.
        /// </summary>
        Image _image;
        FrameworkElement _imageContainer;
        /// <summary>
        /// Current buffer shown by _image; replaced on each resize and null until the container has
        /// a size.
        /// </summary>
        WriteableBitmap _buffer = null;

        #endregion Private

        #region DependencyProperties

        /// <summary>
        /// Registered as bubbling, so a parent element can handle Paint for a BitmapSurface inside
        /// it.
        /// </summary>
        public static readonly RoutedEvent PaintEvent =
            EventManager.RegisterRoutedEvent(
                "Paint", RoutingStrategy.Bubble,
                typeof(PaintRoutedEventHandler), typeof(BitmapSurface));

        public static readonly RoutedEvent ViewportSizeChangedEvent =
            EventManager.RegisterRoutedEvent("ViewportSizeChanged", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<IntegerSize>),
                typeof(BitmapSurface));

        /// <summary>
        /// The callback passes each change to OnVerticalOffsetChanged as new and old values; WPF
        /// calls it only when the value differs, so delta there is never zero.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register("VerticalOffset", typeof(int), typeof(BitmapSurface),
            new FrameworkPropertyMetadata(0, (obj, e) =>
            {
                (obj as BitmapSurface).OnVerticalOffsetChanged((int)e.NewValue, (int)e.OldValue);
            })); // { get; set; }

        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register("HorizontalOffset", typeof(int), typeof(BitmapSurface),
            new FrameworkPropertyMetadata(0, (obj, e) =>
            {
                (obj as BitmapSurface).OnHorizontalOffsetChanged((int)e.NewValue, (int)e.OldValue);
            })); // { get; set; }

        /// <summary>
        /// The key stays private so only SetBuffer can change ViewportSize, and the callback raises
        /// ViewportSizeChanged with the old and new sizes.
        /// </summary>
        private static readonly DependencyPropertyKey ViewportSizePropertyKey =
            DependencyProperty.RegisterReadOnly("ViewportSize", typeof(IntegerSize), typeof(BitmapSurface),
            new FrameworkPropertyMetadata(IntegerSize.Zero, (obj, e) =>
            {
                (obj as BitmapSurface).RaiseViewportSizeChangedEvent((IntegerSize)e.OldValue, (IntegerSize)e.NewValue);
            }));

        public static readonly DependencyProperty ViewportSizeProperty =
            ViewportSizePropertyKey.DependencyProperty; // { get; private set; }

        public static readonly DependencyProperty IsClearBackgroundEnabledProperty =
            DependencyProperty.Register("IsClearBackgroundEnabled", typeof(bool), typeof(BitmapSurface),
            new FrameworkPropertyMetadata(true)); // { get; set; }

        public static readonly DependencyProperty IsDifferentialResizeEnabledProperty =
            DependencyProperty.Register("IsDifferentialResizeEnabled", typeof(bool), typeof(BitmapSurface),
            new FrameworkPropertyMetadata(true)); // { get; set; }

        #endregion DependencyProperties
    }
}
