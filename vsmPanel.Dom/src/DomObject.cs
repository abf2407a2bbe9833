/*
 * Base for objects in the panel DOM, giving one reading pass over an express node and a change
 * event raised after it. ReadExpress copies the node's Rsn and Index onto the object and lets
 * ReadExpressOverride walk the children. It then raises Changed with the new and removed children
 * gathered in the reading context. Subclasses hook in by overriding ReadExpressContainer and
 * ReadExpressAttribute, which return true when they consumed a node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Base;
using vsmPanel.Transport;

namespace vsmPanel.Dom
{
    public abstract class DomObject : BaseObject
    {
        protected internal DomObject(DomObjectFactory factory)
        {
            Factory = factory;
        }

        protected internal DomObjectFactory Factory { get; }

        protected virtual bool ReadExpressContainer(ExpressNode node, DomReadingContext context)
        {
            return false;
        }

        protected virtual bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
        {
            return false;
        }

        /// <summary>
        /// Container children go to ReadExpressContainer and all others to ReadExpressAttribute.
        /// Their results are not used here, so unhandled nodes are simply dropped.
        /// </summary>
        protected virtual void ReadExpressOverride(ExpressNode node, ulong oldRsn, int oldIndex, DomReadingContext context)
        {
            foreach (var childNode in node)
            {
                if (childNode.IsContainer)
                {
                    ReadExpressContainer(childNode, context);
                }
                else
                {
                    ReadExpressAttribute(childNode, context);
                }
            }
        }

        public void ReadExpress(ExpressNode node, DomReadingContext context)
        {
            // Captured before being overwritten so that overrides receive the object's previous
            // Rsn and Index alongside the new ones.
            var oldRsn = Rsn;
            var oldIndex = Index;

            Rsn = node.Rsn;
            Index = node.Index;

            ReadExpressOverride(node, oldRsn, oldIndex, context);

            // The event args hold the context's own lists, not copies, so later additions to them
            // are visible to handlers that kept them.
            OnChanged(new NotifyChangedEventArgs(context.NewChildren, context.RemovedChildren));
        }

        public event EventHandler<NotifyChangedEventArgs>? Changed;

        public virtual IEnumerable<DomObject> EnumerateChildren() => Enumerable.Empty<DomObject>();

        protected internal virtual void OnChanged(NotifyChangedEventArgs e)
        {
            Changed?.Invoke(this, e);
        }
    }

    public class NotifyChangedEventArgs : EventArgs
    {
        public NotifyChangedEventArgs(IEnumerable<DomObject> newChildren, IEnumerable<DomObject> removedChildren)
        {
            NewChildren = newChildren;
            RemovedChildren = removedChildren;
        }

        public IEnumerable<DomObject> NewChildren { get; }

        public IEnumerable<DomObject> RemovedChildren { get; }
    }
}
