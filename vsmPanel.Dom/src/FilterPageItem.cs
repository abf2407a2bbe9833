/*
 * Page item that reads the list of page items associated with a filter from the ASPI container.
 * The constructor first sets a white background and a black foreground, which stand until
 * something else assigns them.
 */
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Data;
using vsmPanel.Lib.Drawing;
using vsmPanel.Transport;

namespace vsmPanel.Dom
{
    public class FilterPageItem : PageItem
    {
        private IList<ulong> _associatedPageItems;

        protected internal FilterPageItem(DomObjectFactory factory, Panel panel)
            : base(factory, panel)
        {
            BackgroundColor = ColorArgb.White;
            ForegroundColor = ColorArgb.Black;
        }

        public override int ZIndex => GetSmartPageItemZIndex(this);

        public IList<ulong> AssociatedPageItems
        {
            get => _associatedPageItems;
            private set => SetProperty(ref _associatedPageItems, value);
        }

        protected override bool ReadExpressContainer(ExpressNode node, DomReadingContext context)
        {
            if (node.Id == EExpress.ASPI)
            {
                ReadAssociatedPageItems(node);
            }
            else
            {
                return base.ReadExpressContainer(node, context);
            }

            return true;
        }

        /// <summary>
        /// Takes every child whose Id is PageItem, container or not, and reads its value as a
        /// ulong. The query is lazy, so copying it into a new List runs it once and fixes the
        /// result. An empty ASPI container gives an empty list, while AssociatedPageItems stays
        /// null if no ASPI container is read.
        /// </summary>
        private void ReadAssociatedPageItems(ExpressNode node)
        {
            var associatedPageItems = node.Where(childNode => childNode.Id == EExpress.PageItem).Select(childNode => childNode.GetValue<ulong>());

            AssociatedPageItems = new List<ulong>(associatedPageItems);
        }
    }
}
