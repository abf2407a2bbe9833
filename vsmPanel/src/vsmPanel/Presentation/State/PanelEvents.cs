/*
 * Defines two bubbling WPF routed events for panel controls. RequestPanelContext lets a control
 * find its PanelContext: the control raises the event from itself, a handler higher in the element
 * tree fills in Context, and the raise method returns whatever was set, or null if no handler set
 * it. RequestPanelNumberChange carries no data and only notifies ancestors. The Add and Remove
 * helpers follow WPF's naming for attached-event handlers.
 */
#region Usings

using Lanrotor.Common.Validation;
using System.Windows;
using System.Windows.Controls;
using vsmPanel.Data;

#endregion

namespace vsmPanel.Presentation.State
{
    public static class PanelEvents
    {
        public class RequestPanelContextRoutedEventArgs : RoutedEventArgs
        {
            /// <summary>
            /// Public setter so the handler that answers the request can store the context here.
            /// </summary>
            public PanelContext Context
            {
                get;
                set;
            }
            public RequestPanelContextRoutedEventArgs(RoutedEvent routedEvent, object source)
                : base(routedEvent, source)
            {
            }
        }

        public delegate void RequestPanelContextRoutedEventHandler(object sender, RequestPanelContextRoutedEventArgs e);

        public static readonly RoutedEvent RequestPanelContextEvent = EventManager.RegisterRoutedEvent(
            "RequestPanelContext", RoutingStrategy.Bubble,
            typeof(RequestPanelContextRoutedEventHandler), typeof(PanelEvents));

        /// <summary>
        /// The cast requires a UIElement; passing another kind of DependencyObject throws
        /// InvalidCastException.
        /// </summary>
        public static void AddRequestPanelContextHandler(DependencyObject element, RequestPanelContextRoutedEventHandler handler)
        {
            ((UIElement)element).AddHandler(RequestPanelContextEvent, handler);
        }

        public static void RemoveRequestPanelContextHandler(DependencyObject element, RequestPanelContextRoutedEventHandler handler)
        {
            ((UIElement)element).RemoveHandler(RequestPanelContextEvent, handler);
        }


        public static PanelContext RaiseRequestPanelContextEvent(UIElement element)
        {
            var eargs = new RequestPanelContextRoutedEventArgs(RequestPanelContextEvent, element);
            // RaiseEvent runs the handlers synchronously, so Context is read only after every
            // handler on the route has run.
            element.RaiseEvent(eargs);
            return eargs.Context;
        }


        

        public static readonly RoutedEvent RequestPanelNumberChangeEvent = EventManager.RegisterRoutedEvent(
            "RequestPanelNumberChange", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(PanelEvents));


        public static void AddRequestPanelNumberChangeHandler(DependencyObject element, RoutedEventHandler handler)
        {
            ((UIElement)element).AddHandler(RequestPanelNumberChangeEvent, handler);
        }

        public static void RemoveRequestPanelNumberChangeHandler(DependencyObject element, RoutedEventHandler handler)
        {
            ((UIElement)element).RemoveHandler(RequestPanelNumberChangeEvent, handler);
        }


        public static void RaiseRequestPanelNumberChangeEvent(UIElement element)
        {
            var eargs = new RoutedEventArgs(RequestPanelNumberChangeEvent, element);
            element.RaiseEvent(eargs);
        }
    }
}
