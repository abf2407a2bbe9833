/*
 * Inner tree node that owns the child list. Each child fills this list from its base constructor,
 * and children are found by Id with a linear scan.
 */
using System.Collections.Generic;

namespace vsmPanel.Transport
{
  public class ExpressContainer : ExpressNode
  {
    public ExpressContainer(ExpressNode parent) : base(parent)
    {
      Children = new List<ExpressNode>();
    }

    /// <summary>
    /// Returns the first child whose Id matches, so any later duplicates can't be reached here.
    /// Returns null when nothing matches.
    /// </summary>
    public override ExpressNode this[EExpress id]
    {
      get
      {
        for (int i = 0, length = Children.Count; i < length; i++)
        { // avoid expensive enumerators
          ExpressNode node = Children[i];
          if (node.Id == id)
            return node;
        }
        return null;
      }
    }

    public override int Count => Children.Count;

    public override IEnumerator<ExpressNode> GetEnumerator()
    {
      return Children.GetEnumerator();
    }
  }
}
