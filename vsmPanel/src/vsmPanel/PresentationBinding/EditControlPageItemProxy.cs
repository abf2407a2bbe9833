/*
 * Adds enablement, numpad-icon visibility and the attached gadget to an edit control page item.
 * The gadget is looked up in the kernel's gadget table by AttachedGadgetRsn and cached. The cache
 * is dropped when the RSN changes and replaced when the table reports a new entry with that RSN,
 * each time raising AttachedGadget.
 */
using System.ComponentModel;
using System.Linq;
using vsmPanel.Base;
using vsmPanel.Core;
using vsmPanel.Dom;
using vsmPanel.Data;

namespace vsmPanel.PresentationBinding
{
    public class EditControlPageItemProxy : EditControlPageItem
    {
        private Gadget _gadget;

        internal EditControlPageItemProxy(ProxyFactory factory, PanelProxy panel)
            : base(factory, panel)
        {
            // The kernel's gadget holder keeps its handlers weakly, so this subscription does not
            // keep a discarded proxy alive.
            Kernel.Instance.Gadgets.EntriesUpdate += Gadgets_EntriesUpdate;
        }

        public bool IsEnabled => !IsReadOnly;

        /// <summary>
        /// The icon is only shown for an editable control on a panel that uses keypad entry.
        /// </summary>
        public bool ShowNumpadIcon => !IsReadOnly && Panel.EntryMode == EntryMode.Keypad;

        public Gadget AttachedGadget => _gadget ?? (_gadget = Kernel.Instance.Gadgets[AttachedGadgetRsn]);

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName == "AttachedGadgetRsn")
            {
                _gadget = null;
                OnPropertyChanged("AttachedGadget");
            }
            else if (e.PropertyName == "IsReadOnly")
            {
                OnPropertyChanged("IsEnabled");
                OnPropertyChanged("ShowNumpadIcon");
            }
            else if (e.PropertyName == "Panel")
            {
                // ShowNumpadIcon reads Panel.EntryMode, so a different panel may change it.
                OnPropertyChanged("ShowNumpadIcon");
            }
        }

        private void Gadgets_EntriesUpdate(object sender, EntriesUpdateEventArgs<Gadget> e)
        {
            if (e.NewEntries != null)
            {
                // Only a matching new entry replaces the cache; updates for other gadgets leave it
                // as is.
                var gadget = e.NewEntries
                    .Where(entry => entry.Rsn == AttachedGadgetRsn)
                    .FirstOrDefault();

                if (gadget != null)
                {
                    _gadget = gadget;
                    OnPropertyChanged("AttachedGadget");
                }
            }
        }
    }
}
