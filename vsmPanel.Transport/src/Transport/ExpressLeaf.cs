/*
 * Terminal tree node holding one decoded value of type T. It has no children, so lookup returns
 * null, Count is zero and enumeration yields nothing.
 */
using System.Collections.Generic;
using System.Linq;

namespace vsmPanel.Transport
{
  public class ExpressLeaf<T> : ExpressNode
  {
    public ExpressLeaf(ExpressNode parent, T value) : base(parent)
    {
      Value = value;
    }

    public T Value { get; }

    public override ExpressNode this[EExpress id] => null;

    public override int Count => 0;

    public override IEnumerator<ExpressNode> GetEnumerator()
    {
      return Enumerable.Empty<ExpressNode>().GetEnumerator();
    }
  }
}
