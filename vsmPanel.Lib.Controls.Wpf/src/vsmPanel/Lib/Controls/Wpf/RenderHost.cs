/*
 * Lets outside code draw an element's content. Each time WPF renders the element, OnRender raises
 * a bubbling Render routed event that carries the DrawingContext, so a handler on the element or
 * on any ancestor can draw into it.
 */
using System.Windows;
using System.Windows.Media;

namespace vsmPanel.Lib.Controls.Wpf
{
public class RenderHost : FrameworkElement
{
    public class RenderRoutedEventArgs : RoutedEventArgs
    {
        public RenderRoutedEventArgs(RoutedEvent routedEvent, object source, DrawingContext dc)
            : base (routedEvent, source)
        {
            DrawingContext = dc;
        }

        public DrawingContext DrawingContext { get; private set; }
    }
    public delegate void RenderRoutedEventHandler(object sender, RenderRoutedEventArgs e);

    /// <summary>
    /// Bubble routing lets a handler attached to a container receive Render from every RenderHost
    /// below it; e.Source tells which host is being drawn.
    /// </summary>
    public static readonly RoutedEvent RenderEvent =
        EventManager.RegisterRoutedEvent("Render", RoutingStrategy.Bubble, typeof(RenderRoutedEventHandler), typeof(RenderHost));

    // Provide CLR accessors for the event
    public event RenderRoutedEventHandler Render
    {
        add { AddHandler(RenderEvent, value); }
        remove { RemoveHandler(RenderEvent, value); }
    }

    void RaiseRenderEvent(DrawingContext dc)
    {
        RenderRoutedEventArgs e = new RenderRoutedEventArgs(RenderEvent, this, dc);
        RaiseEvent(e);
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        RaiseRenderEvent(drawingContext);
    }
}
}
