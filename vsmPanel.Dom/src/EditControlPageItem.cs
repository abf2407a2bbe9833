/*
 * Page item for an edit control that reads five settings from express attribute nodes. These are a
 * read-only flag, the Rsn of an attached gadget, the visibility of the commit button and of the
 * attachment name, and a layout number. ReadExpressAttribute handles these ids and returns true.
 * Any other attribute goes to the PageItem reader, and containers are left entirely to the base
 * class.
 */
using vsmPanel.Data;
using vsmPanel.Transport;

namespace vsmPanel.Dom
{
    public class EditControlPageItem : PageItem
    {
        private bool _isReadOnly;

        /// <summary>
        /// Taken from the AssociatedRSN node; 0 until that node has been read.
        /// </summary>
        private ulong _attachedGadgetRsn;

        private bool _isCommitButtonVisible;

        private bool _isAttachmentNameVisible;

        /// <summary>
        /// Read from the ImageLayout id as a raw int, with no range check.
        /// </summary>
        private int _layout;

        protected internal EditControlPageItem(DomObjectFactory factory, Panel panel)
            : base(factory, panel)
        {
        }

        public override int ZIndex => GetSmartPageItemZIndex(this);

        public bool IsReadOnly
        {
            get => _isReadOnly;
            private set => SetProperty(ref _isReadOnly, value);
        }

        public ulong AttachedGadgetRsn
        {
            get => _attachedGadgetRsn;
            private set => SetProperty(ref _attachedGadgetRsn, value);
        }

        public bool IsCommitButtonVisible
        {
            get => _isCommitButtonVisible;
            private set => SetProperty(ref _isCommitButtonVisible, value);
        }

        public bool IsAttachmentNameVisible
        {
            get => _isAttachmentNameVisible;
            private set => SetProperty(ref _isAttachmentNameVisible, value);
        }

        public int Layout
        {
            get => _layout;
            private set => SetProperty(ref _layout, value);
        }

        /// <summary>
        /// Each node sets at most one property. An id missing from a read leaves its property at
        /// the value from an earlier read.
        /// </summary>
        protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
        {
            switch (node.Id)
            {
                case EExpress.ReadOnly:
                    IsReadOnly = node.GetValue<bool>();
                    break;

                case EExpress.AssociatedRSN:
                    AttachedGadgetRsn = node.GetValue<ulong>();
                    break;

                case EExpress.IsCommitButtonVisibility:
                    IsCommitButtonVisible = node.GetValue<bool>();
                    break;

                case EExpress.IsAttachmentNameVisibility:
                    IsAttachmentNameVisible = node.GetValue<bool>();
                    break;

                case EExpress.ImageLayout:
                    Layout = node.GetValue<int>();
                    break;

                default:
                    return base.ReadExpressAttribute(node, context);
            }

            return true;
        }
    }
}
