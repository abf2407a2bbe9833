/*
 * An input box bound to an EditControlPageItem that shows a value pushed in from the panel and
 * sends the user's edit back as a GadgetValueMessage. Inbound values reach the textbox while
 * TextChanged is suppressed, so only user typing sets IsEditing, and while IsEditing is true new
 * inbound values are ignored. Submit dispatches the text through the PanelContext fetched on
 * Loaded and clears IsEditing; reset clears it and restores InboundValue. The shared
 * NumPadViewModel is subscribed on Loaded, unsubscribed and closed on Unloaded, and opened on
 * focus or icon click.
 */
namespace vsmPanel.Presentation.Controls {
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Input;
    using System.Windows.Controls;
    using vsmPanel.Base;
    using vsmPanel.Data;
    using vsmPanel.Dom;
    using vsmPanel.Presentation.State;
    using vsmPanel.PresentationBinding;
    using vsmPanel.Remote.Messages;

    /// <summary>
    /// Interaction logic for EditControl.xaml
    /// </summary>
    public partial class EditControl : INotifyPropertyChanged {
        /// <summary>
        /// The change callback sends every new value to InternalSetInboundValue, so a binding
        /// update reaches the textbox unless an edit is in progress.
        /// </summary>
        public static readonly DependencyProperty InboundValueProperty =
            DependencyProperty.Register(
                "InboundValue",
                typeof(string),
                typeof(EditControl),
                new FrameworkPropertyMetadata(null, delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
                    ((EditControl)obj).InternalSetInboundValue((string)e.NewValue);
                })
            );

        private EditControlPageItem PageItem {
            get {
                return this.DataContext as EditControlPageItem;
            }
        }

        /// <summary>
        /// The key stays private, so only this class can set IsEditing, while others can read it or
        /// bind to IsEditingProperty.
        /// </summary>
        private static readonly DependencyPropertyKey IsEditingPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "IsEditing",
                typeof(bool),
                typeof(EditControl),
                new FrameworkPropertyMetadata(false)
            );

        public static readonly DependencyProperty IsEditingProperty = IsEditingPropertyKey.DependencyProperty;

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _showClose = false;

        /// <summary>
        /// Starts true, so text changes before the first inbound value is applied do not mark the
        /// control as editing.
        /// </summary>
        private bool _suspendValueChanged = true;

        private PanelContext _panelContext;

        public EditControl() {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public bool ShowClose {
            get { return _showClose; }
            set {
                _showClose = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowClose)));
            }
        }

        public string InboundValue {
            get { return (string)GetValue(InboundValueProperty); }
            set { SetValue(InboundValueProperty, value); }
        }

        public bool IsEditing {
            get { return (bool)GetValue(IsEditingProperty); }
            private set { SetValue(IsEditingPropertyKey, value); }
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            // The context may be null; submitButton_Click then sends nothing but still clears
            // IsEditing.
            _panelContext = PanelEvents.RaiseRequestPanelContextEvent(this);
            NumPadViewModel.Instance.TargetChanged += OnNumPadTargetChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e) {
            // The pad is closed only if it targets this control's textbox, so a pad opened for
            // another control stays open.
            if (NumPadViewModel.Instance.Target == inputTextbox) {
                NumPadViewModel.Instance.Close();
            }

            // Detaches from the singleton so it no longer calls into, or holds a reference to, an
            // unloaded control.
            NumPadViewModel.Instance.TargetChanged -= OnNumPadTargetChanged;
        }

        private void OnNumPadTargetChanged(TextBox textBox) {
            // Raises PropertyChanged so the bound close affordance shows only while the pad
            // targets this textbox.
            ShowClose = textBox == inputTextbox;
        }

        private void InternalSetInboundValue(string value) {
            // Drops inbound values during a user edit; reset clears IsEditing first so its restore
            // is not dropped here.
            if (IsEditing) {
                return;
            }

            // Setting Text raises TextChanged synchronously, and the flag makes that handler
            // return, so a value set in code does not count as an edit.
            _suspendValueChanged = true;
            inputTextbox.Text = value;
            _suspendValueChanged = false;
        }

        private void inputTextbox_TextChanged(object sender, TextChangedEventArgs e) {
            if (_suspendValueChanged)
                return;

            IsEditing = true;
        }

        private void submitButton_Click(object sender, RoutedEventArgs e) {
            var pageItem = this.DataContext as EditControlPageItem;

            // If either the context or the page item is missing, nothing is dispatched, but
            // IsEditing is still cleared, so the next inbound value overwrites the typed text.
            if (_panelContext != null &&
                pageItem != null) {
                // dispatch value to remote side
                var value = new GadgetValueMessage() {
                    ButtonRsn = pageItem.AttachedGadgetRsn,
                    Value = inputTextbox.Text,
                    IsStringValue = true
                };

                _panelContext.RaiseDispatchRemoteMessage(this, value);
            }

            // decouple value
            IsEditing = false;
        }

        private void resetButton_Click(object sender, RoutedEventArgs e) {
            // Must come before InternalSetInboundValue; otherwise the IsEditing guard would return
            // and the typed text would remain.
            IsEditing = false;

            // restore initial value from panel control
            InternalSetInboundValue(InboundValue);
        }

        private void inputTextbox_PreviewKeyDown(object sender, KeyEventArgs e) {
            var pageItem = this.DataContext as EditControlPageItem;

            switch(e.Key) {
                case Key.Enter:
                    // Enter and Escape only submit or reset when the page item's commit button is
                    // hidden.
                    if(!pageItem.IsCommitButtonVisible) {
                        submitButton_Click(sender, e);
                    }

                    break;

                case Key.Escape:
                    if(!pageItem.IsCommitButtonVisible) {
                        resetButton_Click(sender, e);
                    }

                    // Escape also closes the pad when it is open for this textbox.
                    if(NumPadViewModel.Instance.Target == inputTextbox &&
                       NumPadViewModel.Instance.Show) {
                        NumPadViewModel.Instance.Close();
                    }

                    break;

            }
        }

        private void inputTextbox_GotFocus(object sender, RoutedEventArgs e) {
            EditControlPageItem pageItem = this.PageItem;
            // With no page item, the null-conditional comparison is false, so no pad opens.
            if(pageItem?.Panel.EntryMode == EntryMode.PhysicalKeyboard) {
                OpenNumPad(sender, e, pageItem);
            }
        }

        private void OpenNumPad(object sender, RoutedEventArgs e, EditControlPageItem pageItem) {
            // The pad's submit callback calls submitButton_Click again with the original sender
            // and args, and the page item's Layout is cast to the pad's layout type.
            NumPadViewModel.Instance.Open(
                pageItem,
                inputTextbox,
                () => submitButton_Click(sender, e),
                (NumPadViewModel.Layout)pageItem.Layout);
        }

        private void NumPadIcon_MouseDown(object sender, MouseButtonEventArgs e) {
            // Clicking the icon toggles the pad: a pad already open for this textbox is closed
            // instead of reopened.
            if(NumPadViewModel.Instance.Target == inputTextbox &&
               NumPadViewModel.Instance.Show) {

                NumPadViewModel.Instance.Close();
                return;
            }

            OpenNumPad(sender, e, this.PageItem);
        }

        private void inputTextbox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            EditControlPageItem pageItem = this.PageItem;
            // In PhysicalKeyboard mode, a first click on an unfocused box is swallowed and focus
            // is set in code, which goes on to open the pad through inputTextbox_GotFocus.
            if(pageItem?.Panel.EntryMode != EntryMode.PhysicalKeyboard) {
                return;
            }

            if(sender is TextBox textBox && !textBox.IsKeyboardFocusWithin) {
                e.Handled = true;
                textBox.Focus();
            }
        }
    }
}
