/*
 * A modal editor for a ScheduledEvent that binds its fields through a proxy set as DataContext.
 * The proxy writes every edit straight to the event and raises change notices for dependent
 * values. Begin, Duration and End are kept consistent this way. The constructor also builds the
 * source tree from the kernel's signals, grouped under their families, and picks templates by
 * where each item is shown. OK checks the name, writes it back through the proxy and closes with a
 * true result.
 */
namespace vsmPanel.Presentation.Dialogs
{
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Presentation.Controls;
using vsmPanel.Lib.Extensions;

public partial class EditEventDialog : Window
{
    public EditEventDialog(ScheduledEvent oEvent)
    {
        InitializeComponent();

        // Edits that bindings have already pushed through the proxy are stored on oEvent itself,
        // so the caller holds the edited object whatever the dialog result is.
        DataContext = new EventBindingProxy(oEvent);
        nameTextBox.Focus();

        InitSourceSelector();
    }

    class EventBindingProxy : INotifyPropertyChanged
    {
        public EventBindingProxy(ScheduledEvent oEvent)
        {
            Event = oEvent;
        }

        public ScheduledEvent Event
        {
            get; private set;
        }

        public SchedulingChannel Channel
        {
            get
            {
                return Event.PrimaryChannel;
            }
        }

        /// <summary>
        /// When IsVisible rejects the stored name, the resource default is shown instead; since OK
        /// writes the textbox back, that default can end up as the event's name.
        /// </summary>
        public string Name
        {
            get
            {
                var name = Event.Name;
                if (name.IsVisible())
                    return name;
                else
                    return vsmPanel.Properties.Resources.NewEventName;
            }
            set
            {
                Event.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Comment
        {
            get
            {
                return Event.Comment;
            }
            set
            {
                Event.Comment = value;
                OnPropertyChanged("Comment");
            }
        }

        /// <summary>
        /// Begin, Duration and End all act on the first occurrence only; First throws if the event
        /// has no occurrences.
        /// </summary>
        public DateTime Begin
        {
            get
            {
                return Event.Occurrences.First().Begin;
            }
            set
            {
                var occurrence = Event.Occurrences.First();
                // The duration is read before Begin changes so the occurrence moves as a block:
                // Begin 10:00 to 11:00 with Begin set to 12:00 gives End 13:00.
                var origDuration = occurrence.Duration;

                occurrence.Begin = value;
                occurrence.End = value + origDuration;
                OnPropertyChanged("Begin");
                OnPropertyChanged("End");
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return Event.Occurrences.First().Duration;
            }
            set
            {
                Event.Occurrences.First().Duration = value;
                OnPropertyChanged("Duration");
                // End is re-announced so bindings re-read it after the duration changes.
                OnPropertyChanged("End");
            }
        }

        public DateTime End
        {
            get
            {
                return Event.Occurrences.First().End;
            }
            set
            {
                Event.Occurrences.First().End = value;
                OnPropertyChanged("End");
                // Duration is re-announced for the same reason when End moves.
                OnPropertyChanged("Duration");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    void InitSourceSelector()
    {
        // Both fixed templates are cleared because WPF uses ItemTemplate in preference to
        // ItemTemplateSelector, which would otherwise never be consulted.
        sourceSelector.ItemTemplate = null;
        TreeSelector.SetSelectionBoxItemTemplate(sourceSelector, null);
        sourceSelector.ItemTemplateSelector = new SourceTemplateSelector(this);

        var kernel = Kernel.Instance;
        var families = new Dictionary<ulong, TreeSelectorItem>();
        var roots = new List<TreeSelectorItem>();

        foreach (var family in kernel.Signals.SignalFamilies)
        {
            // Families are keyed by Rsn; a repeated Rsn replaces the earlier entry.
            families[family.Rsn] = new TreeSelectorItem() { Value = family };
        }

        foreach (var signal in kernel.Signals)
        {
            var item = new TreeSelectorItem() { Value = signal };
            // FamilyRsn 0 puts a signal at the top level; any other value must match a family
            // already loaded, or the dictionary indexer throws KeyNotFoundException.
            if (signal.FamilyRsn == 0)
            {
                roots.Add(item);
            }
            else
            {
                families[signal.FamilyRsn].Items.Add(item);
            }
        }

        // Families, including empty ones, are added before loose signals; their order follows
        // Dictionary enumeration, which is not guaranteed to match load order.
        foreach (var family in families.Values)
        {
            sourceSelector.RootItem.Items.Add(family);
        }
        foreach (var signal in roots)
        {
            sourceSelector.RootItem.Items.Add(signal);
        }
    }

    /// <summary>
    /// Picks the family template only for a family shown inside a dropdown item, and the generic
    /// template for everything else, including the selection box.
    /// </summary>
    private class SourceTemplateSelector : DataTemplateSelector
    {
        private Window _parentWindow;

        public SourceTemplateSelector(Window parentWindow)
        {
            _parentWindow = parentWindow;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template;

            if (item is TreeSelectorItem && ((TreeSelectorItem)item).Value is SignalFamily && IsInComboItem(container))
            {
                // FindResource throws if the key is missing; `as` yields null if the resource is
                // not a DataTemplate.
                template = _parentWindow.FindResource("sourceSelectorFamilyTemplate") as DataTemplate;
            }
            else
            {
                template = _parentWindow.FindResource("sourceSelectorGenericTemplate") as DataTemplate;
            }

            return template;
        }

        private bool IsInComboItem(DependencyObject obj)
        {
            // Checks the element itself and at most seven ancestors, so a ComboBoxItem deeper than
            // that is not detected.
            for (int i = 0; obj != null && i < 8; i++, obj = VisualTreeHelper.GetParent(obj))
            {
                if (obj is ComboBoxItem)
                {
                    return true;
                }
            }
            return false;
        }
    }

    void nameTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        nameTextBox.SelectAll();
        // Marking the event handled stops it from going further up the tree after the text is
        // selected.
        e.Handled = true;
    }

    private void okButton_Click(object sender, RoutedEventArgs e)
    {
        // With a validation error or an empty name, OK does nothing and the dialog stays open
        // without a message.
        if (Validation.GetHasError(nameTextBox) || string.IsNullOrEmpty(nameTextBox.Text))
            return;

        ((EventBindingProxy)DataContext).Name = nameTextBox.Text;

        DialogResult = true;
    }
}
}
