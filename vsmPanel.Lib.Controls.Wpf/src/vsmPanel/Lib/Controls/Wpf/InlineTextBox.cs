/*
 * A text box that switches between a display mode showing NonEditableText and an edit mode showing
 * EditableText, with IsEditable tracking the mode. Gaining keyboard focus while not editing enters
 * edit mode: it copies EditableText into Text, raises Enter and selects everything. Return leaves
 * and commits. Escape, Tab when HandlesTab is set, focus loss, a left click outside the control
 * and unloading all leave with IsCanceled true. Every exit goes through DoLeave, which raises
 * Leave before restoring NonEditableText. While editing, the control can capture the mouse so that
 * clicks outside still reach it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace vsmPanel.Lib.Controls.Wpf
{
    public class InlineTextBox : TextBox
    {
        /// <summary>
        /// The current mode; the two text callbacks and the focus handlers read it to decide which
        /// text Text shows.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register(
                /* name: */ "IsEditable",
                /* propertyType: */ typeof(bool),
                /* ownerType: */ typeof(InlineTextBox),
                /* typeMetadata: */ new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Text shown and edited in edit mode; a change made while not editing is stored and only
        /// appears on the next DoEnter.
        /// </summary>
        public static readonly DependencyProperty EditableTextProperty =
            DependencyProperty.Register(
                /* name: */ "EditableText",
                /* propertyType: */ typeof(string),
                /* ownerType: */ typeof(InlineTextBox),
                /* typeMetadata: */ new FrameworkPropertyMetadata(
                    /* defaultValue: */ null,
                    /* propertyChangedCallback: */ EditableTextPropertyChanged));
        /// <summary>
        /// Text shown outside edit mode; every DoLeave writes it back into Text.
        /// </summary>
        public static readonly DependencyProperty NonEditableTextProperty =
            DependencyProperty.Register(
                /* name: */ "NonEditableText",
                /* propertyType: */ typeof(string),
                /* ownerType: */ typeof(InlineTextBox),
                /* typeMetadata: */ new FrameworkPropertyMetadata(
                    /* defaultValue: */ null,
                    /* propertyChangedCallback: */ NonEditableTextPropertyChanged));
        public static readonly DependencyProperty HandlesTabProperty =
            DependencyProperty.Register(
                /* name: */ "HandlesTab",
                /* propertyType: */ typeof(bool),
                /* ownerType: */ typeof(InlineTextBox),
                /* typeMetadata: */ new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Defaults to true: the control captures the mouse when the pointer leaves during editing
        /// and releases it on leave.
        /// </summary>
        public static readonly DependencyProperty CapturesMouseProperty =
            DependencyProperty.Register(
                /* name: */ "CapturesMouse",
                /* propertyType: */ typeof(bool),
                /* ownerType: */ typeof(InlineTextBox),
                /* typeMetadata: */ new FrameworkPropertyMetadata(true));
        public static readonly RoutedEvent EnterEvent;
        public static readonly RoutedEvent LeaveEvent;
        /// <summary>
        /// Registers both bubbling events and points the default style key at this type, so the
        /// control looks up a style keyed on InlineTextBox instead of the TextBox style.
        /// </summary>
        static InlineTextBox()
        {
            EnterEvent =
                EventManager.RegisterRoutedEvent(
                    /* name: */ "Enter",
                    /* routingStrategy: */ RoutingStrategy.Bubble,
                    /* handlerType: */ typeof(RoutedEventHandler),
                    /* ownerType: */ typeof(InlineTextBox));
            // Leave uses its own handler type so handlers receive LeaveRoutedEventArgs carrying
            // IsCanceled.
            LeaveEvent =
                EventManager.RegisterRoutedEvent(
                    /* name: */ "Leave",
                    /* routingStrategy: */ RoutingStrategy.Bubble,
                    /* handlerType: */ typeof(LeaveRoutedEventHandler),
                    /* ownerType: */ typeof(InlineTextBox));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(InlineTextBox),
                new FrameworkPropertyMetadata(typeof(InlineTextBox)));
        }
        public InlineTextBox()
        {
            // Unloading always runs DoLeave(true), which raises Leave as canceled even when no
            // edit was in progress.
            Unloaded += OnUnloaded;
        }
        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }
        public string EditableText
        {
            get => (string)GetValue(EditableTextProperty);
            set => SetValue(EditableTextProperty, value);
        }
        /// <summary>
        /// Keeps Text in step with EditableText only while editing, so the display text is not
        /// overwritten.
        /// </summary>
        private static void EditableTextPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var txt = (InlineTextBox)obj;
            if (txt.IsEditable)
            {
                txt.Text = txt.EditableText;
            }
        }
        public string NonEditableText
        {
            get => (string)GetValue(NonEditableTextProperty);
            set => SetValue(NonEditableTextProperty, value);
        }
        private static void NonEditableTextPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var txt = (InlineTextBox)obj;
            if (!txt.IsEditable)
            {
                txt.Text = txt.NonEditableText;
            }
        }
        public bool HandlesTab
        {
            get => (bool)GetValue(HandlesTabProperty);
            set => SetValue(HandlesTabProperty, value);
        }
        public bool CapturesMouse
        {
            get => (bool)GetValue(CapturesMouseProperty);
            set => SetValue(CapturesMouseProperty, value);
        }
        public event RoutedEventHandler Enter
        {
            add => AddHandler(EnterEvent, value);
            remove => RemoveHandler(EnterEvent, value);
        }
        private void RaiseEnterEvent()
        {
            var eventArgs = new RoutedEventArgs(EnterEvent, this);
            RaiseEvent(eventArgs);
        }
        public event LeaveRoutedEventHandler Leave
        {
            add => AddHandler(LeaveEvent, value);
            remove => RemoveHandler(LeaveEvent, value);
        }
        private void RaiseLeaveEvent(bool isCanceled)
        {
            var eventArgs = new LeaveRoutedEventArgs(LeaveEvent, this, isCanceled);
            RaiseEvent(eventArgs);
        }
        /// <summary>
        /// Return commits and Escape cancels, and both are marked handled so the base TextBox does
        /// not process them. Tab cancels only when HandlesTab is set; otherwise the base TextBox
        /// handles it as usual.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    DoLeave(true);
                    e.Handled = true;
                    break;
                case Key.Return:
                    DoLeave(false);
                    e.Handled = true;
                    break;
                case Key.Tab:
                    if (HandlesTab)
                    {
                        DoLeave(true);
                        e.Handled = true;
                    }
                    else
                    {
                        base.OnKeyDown(e);
                    }
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // The guard stops focus that arrives during editing from resetting Text and the
            // selection.
            if (!IsEditable)
            {
                DoEnter();
            }
        }
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Losing focus during editing cancels rather than commits.
            if (IsEditable)
            {
                DoLeave(true);
            }
        }
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // A point outside the rendered bounds means the click landed elsewhere; such a click
            // normally reaches this control only while it holds mouse capture.
            var p = e.GetPosition(this);
            if (!VisualTreeHelper.GetDescendantBounds(this).Contains(p))
            {
                DoLeave(true);
            }
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsEditable)
            {
                // Marking the release handled while editing keeps it from reaching ancestors'
                // ordinary handlers.
                e.Handled = true;
            }
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Capturing the mouse when the pointer leaves lets the next outside click arrive here
            // and end the edit.
            if (IsEditable && CapturesMouse)
            {
                CaptureMouse();
            }
        }
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DoLeave(true);
        }
        /// <summary>
        /// Text is set before IsEditable turns true, so Enter handlers already see the edit text;
        /// Focus and SelectAll run last so the whole value can be typed over.
        /// </summary>
        private void DoEnter()
        {
            Text = EditableText;
            IsEditable = true;
            RaiseEnterEvent();
            Focus();
            SelectAll();
        }
        /// <summary>
        /// Leave is raised while IsEditable and Text still hold the edited state, so a commit
        /// handler can read the typed value before NonEditableText replaces it.
        /// </summary>
        private void DoLeave(bool isCanceled)
        {
            RaiseLeaveEvent(isCanceled);
            IsEditable = false;
            Text = NonEditableText;
            if (CapturesMouse)
            {
                ReleaseMouseCapture();
            }
        }
        public delegate void LeaveRoutedEventHandler(object sender, LeaveRoutedEventArgs e);
        /// <summary>
        /// IsCanceled is false only for Return; every other exit passes true.
        /// </summary>
        public class LeaveRoutedEventArgs : RoutedEventArgs
        {
            public bool IsCanceled { get; private set; }
            public LeaveRoutedEventArgs(RoutedEvent routedEvent, object source, bool isCanceled)
                : base(routedEvent, source)
            {
                IsCanceled = isCanceled;
            }
        }
    }
}
