using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Interop;
using vsmPanel.Presentation.State;
using vsmPanel.Presentation.XamlHelpers;

namespace vsmPanel.Presentation.WindowsForms;

/// <summary>
/// EmbeddedControlWrapper: WindowsFormsHostのクラス
/// </summary>
public abstract class EmbeddedControlWrapper : WindowsFormsHost
{
    /// <summary>
    /// The scroll viewer.
    /// </summary>
    private ScrollViewer _scrollViewer;

    /// <summary>
    /// Hold off timer.
    /// </summary>
    private DispatcherTimerTick _holdOffTimer;

    /// <summary>
    /// Whether or not the child control exists.
    /// </summary>
    protected abstract void EnsureChildExists();

    #region P/Invoke

    /// <summary>
    /// Sets the window region.
    /// </summary>
    [DllImport("User32.dll", SetLastError = true)]
    private static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

    /// <summary>
    /// Creates a rectangular region.
    /// </summary>
    [DllImport("Gdi32.dll", SetLastError = true)]
    private static extern IntPtr CreateRectRgn(int nLeft, int nTop, int nRight, int nBottom);

    #endregion

    #region Initialization

    /// <summary>
    /// Initializes a new instance of the <see cref="EmbeddedControlWrapper"/> class.
    /// </summary>
    public EmbeddedControlWrapper()
    {
        // Called from the base constructor, so an override runs after derived field initializers
        // but before the derived constructor body.
        EnsureChildExists();

        Unloaded += OnUnloaded;
        Loaded += OnLoaded;

        // Scroll events restart this 100 ms timer, so the clip region is recalculated once
        // scrolling pauses rather than on every event.
        _holdOffTimer = new DispatcherTimerTick(this, TimeSpan.FromMilliseconds(100), holdOffTimer_Tick, DispatcherPriority.Background, false);
    }

    /// <summary>
    /// Disposes of the child.
    /// </summary>
    protected virtual void DisposeChild()
    {
        // Child is set to null afterwards, so a call from OnUnloaded followed by one from Dispose
        // disposes it only once.
        Child?.Dispose();
        Child = null;
    }

    #endregion

    #region Event Handling

    /// <summary>
    /// Called when the control is loaded.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event parameters.</param>
    protected virtual void OnLoaded(object sender, RoutedEventArgs e)
    {
        //念のためにチェック
        EnsureChildExists();

        // Loaded can fire again after Unloaded; every subscription here is removed in OnUnloaded
        // so handlers never stack.
        Kernel.Instance.Views.EntriesUpdate += EntriesUpdated;

        // Only the nearest ScrollViewer ancestor is clipped against; without one AdjustRegion
        // leaves the region unchanged.
        _scrollViewer = this.FindVisualParent<ScrollViewer>();
        if (_scrollViewer != null)
        {
            _scrollViewer.ScrollChanged += scrollViewer_ScrollChanged;
        }

        //画面の位置を変更されたときも位置を再調整するために
        AdjustRegion();

        //アップデートを行っているときは、fspに非表示を設定する
        var bind = new Binding(nameof(UiState.UpdatingInProgress))
        {
            Source = State.UiState.Instance,
            Converter = new EmbeddedControlBooleanToVisibilityConverter()
        };
        // Visibility now follows UpdatingInProgress through the converter; a later local
        // Visibility assignment would replace this binding.
        SetBinding(VisibilityProperty, bind);

        // イベントフックする
        ComponentDispatcher.ThreadFilterMessage += ComponentDispatcher_ThreadFilterMessage;
    }

    /// <summary>
    /// メインスレッドのメッセージフィルタ
    /// </summary>
    private void ComponentDispatcher_ThreadFilterMessage(ref MSG msg, ref bool handled)
    {
        //WM_LBUTTONUP
        if (msg.message == 514 && Child != null)
        {
            // MSG.pt holds screen coordinates, which PointToClient converts into the child's
            // client coordinates.
            var posInMainWindow = new System.Drawing.Point(msg.pt_x, msg.pt_y);

            //WinFormsが乗っている場合はWinFormsの座標に変換する
            var posInWinFormsChild = Child.PointToClient(posInMainWindow);

            // Right and bottom edges are exclusive, matching Width and Height.
            if (0 <= posInWinFormsChild.X
                && 0 <= posInWinFormsChild.Y
                && posInWinFormsChild.X < Child.Width
                && posInWinFormsChild.Y < Child.Height)
            {
                // The WinForms child takes the mouse input itself, so a PreviewMouseUp is raised
                // here to let WPF handlers on this element and its ancestors see a left release
                // over it.
                var dummyEvent = new MouseButtonEventArgs(Mouse.PrimaryDevice, msg.time, MouseButton.Left);
                dummyEvent.RoutedEvent = Mouse.PreviewMouseUpEvent;
                dummyEvent.Source = this;

                RaiseEvent(dummyEvent);
            }
        }
    }

    /// <summary>
    /// Entrieses the updated.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">E.</param>
    protected virtual void EntriesUpdated(object sender, EntriesUpdateEventArgs<View> e)
    {
    }

    /// <summary>
    /// Called when the control is unloaded.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event parameters.</param>
    protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (_scrollViewer != null)
        {
            _scrollViewer.ScrollChanged -= scrollViewer_ScrollChanged;
        }

        Kernel.Instance.Views.EntriesUpdate -= EntriesUpdated;

        // イベントフックを解除する
        ComponentDispatcher.ThreadFilterMessage -= ComponentDispatcher_ThreadFilterMessage;

        // The child is disposed on every unload; EnsureChildExists in OnLoaded recreates it if the
        // host is loaded again.
        DisposeChild();
    }

    /// <summary>
    /// Releases all resouce used by the <see cref="EmbeddedControlWrapper"/> object.
    /// </summary>
    /// <param name="disposing"><see langword="true"/> to release all resources.</param>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            DisposeChild();
        }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Converts the object rectangle's coords. to Screen's.
    /// </summary>
    /// <param name="visual">Visual parent object.</param>
    /// <param name="rect">Object rectangle.</param>
    private Rect RectToScreen(Visual visual, Rect rect) => new(
            visual.PointToScreen(rect.TopLeft),
            visual.PointToScreen(rect.BottomRight));

    /// <summary>
    /// Adjusts the region to be displayed.
    /// </summary>
    private void AdjustRegion()
    {
        // Before loading, or without a ScrollViewer, there is no viewport to clip against.
        if (IsLoaded && _scrollViewer != null)
        {
            IntPtr? handle = WpfUtility.GetWindowsFormsHostHandle(this);
            if (handle.HasValue)
            {
                var viewportSize = new Point(_scrollViewer.ViewportWidth, _scrollViewer.ViewportHeight);
                var viewportOffset = new Point(0, 0);
                // Viewport rectangle in screen coordinates; a 300x200 viewport whose origin is at
                // screen (100,50) gives (100,50)-(400,250).
                Rect scrollViewerRectInScreen = RectToScreen(_scrollViewer, new Rect(viewportOffset.X, viewportOffset.Y,
                                                                                     viewportSize.X, viewportSize.Y));

                var hostSize = new Point(RenderSize.Width, RenderSize.Height);
                var hostOffset = new Point(Padding.Left, Padding.Right);
                Rect winFormsHostRectInScreen = RectToScreen(this, new Rect(hostOffset.X, hostOffset.Y,
                                                                            hostSize.X, hostSize.Y));

                // The visible part of the host is where it overlaps the viewport.
                Rect intersectionRectInScreen = Rect.Intersect(scrollViewerRectInScreen, winFormsHostRectInScreen);

                if (PresentationSource.FromVisual(this) != null &&
                    PInvoke.GetWindowRect(handle.Value, out RECT rect))
                {
                    // Window regions are relative to the window's top-left corner, so the window
                    // position is subtracted; intersection (120,60)-(400,250) with the window at
                    // (100,50) gives (20,10)-(300,200).
                    IntPtr region = CreateRectRgn(
                        (int) (intersectionRectInScreen.TopLeft.X - rect.left),
                        (int) (intersectionRectInScreen.TopLeft.Y - rect.top),
                        (int) (intersectionRectInScreen.BottomRight.X - rect.left),
                        (int) (intersectionRectInScreen.BottomRight.Y - rect.top));

                    // SetWindowRgn is skipped when the region could not be created.
                    if (region != IntPtr.Zero && region != new IntPtr(-1))
                    {
                        if (SetWindowRgn(handle.Value, region, true) == 0)
                        {
                            PInvoke.DeleteObject(region);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called when the hold off timer ticks.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event parameters.</param>
    private void holdOffTimer_Tick(object sender, EventArgs e)
    {
        // Stopped first so each burst of scrolling produces a single adjustment.
        _holdOffTimer.Stop();
        AdjustRegion();
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Called when the <see cref="_scrollViewer"/>'s scroll is changed.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event parameters.</param>
    private void scrollViewer_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
    {
        // Stop then Start restarts the 100 ms countdown from the latest scroll event.
        _holdOffTimer.Stop();
        _holdOffTimer.Start();
    }

    #endregion
}
