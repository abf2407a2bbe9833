/*
 * Turns a flat record stream read by ExpressReader into an in-memory tree of containers and typed
 * leaves. BuildTree creates a parentless root container and walks the reader sibling by sibling,
 * and FromReader makes each record a node. For a container record, a child reader is scoped to the
 * container's extent and walked recursively, with the new node as parent. Nodes attach themselves
 * to their parent in the constructor, and FromReader then fills Id, Type and the optional Index or
 * Rsn identifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using vsmPanel.Lib.Drawing;
using Contract = Lanrotor.Common.Validation.Contract;

namespace vsmPanel.Transport
{
  public abstract class ExpressNode : IEnumerable<ExpressNode>
  {
    /// <summary>
    /// The parent must be a container, because only ExpressContainer creates the Children list this
    /// adds to. Index starts at -1, which marks nodes without an integer identifier.
    /// </summary>
    public ExpressNode(ExpressNode parent)
    {
      Index = -1;
      Parent = parent;

      if (parent != null)
      {
        parent.Children.Add(this);
      }
    }

    public ExpressNode Parent { get; protected set; }
    public EExpress Id { get; protected set; }
    public EExpress Type { get; protected set; }
    public int Index { get; private set; }
    public ulong Rsn { get; private set; }
    public bool IsContainer => Type == EExpress.eeExpressType_Container;

    protected IList<ExpressNode> Children { get; set; }
    public abstract int Count { get; }

    public abstract ExpressNode this[EExpress id] { get; }

    public static ExpressNode BuildTree(ExpressReader reader)
    {
      var root = new ExpressContainer(null);
      BuildTree_Recurse(reader, root);
      return root;
    }

    /// <summary>
    /// T must be the exact stored type, so this check is strict. A Byte record is stored as sbyte
    /// and an Integer record as int, so GetValue&lt;byte&gt; or GetValue&lt;long&gt; on them fails.
    /// </summary>
    public T GetValue<T>()
    {
      Contract.IsTrue<ArgumentException>(this is ExpressLeaf<T>, () => new ArgumentException("node type mismatch"));
      return ((ExpressLeaf<T>)this).Value;
    }

    /// <summary>
    /// Returns defaultValue whenever the stored value equals default(T), so a stored 0, false or
    /// null is replaced too. For example, an int leaf holding 0 read with 5 yields 5. A type
    /// mismatch still fails as in GetValue&lt;T&gt;().
    /// </summary>
    public T GetValue<T>(T defaultValue)
    {
      T value = GetValue<T>();
      return !Equals(value, default(T)) ? value : defaultValue;
    }

    public override string ToString()
    {
      return Id + ": " + Type;
    }

    /// <summary>
    /// The current record is handled before advancing, so the reader must already sit on a record.
    /// A container's child reader is first moved past the container's own header record by Next.
    /// Recursion is skipped when no child record fits inside the container's extent.
    /// </summary>
    private static void BuildTree_Recurse(ExpressReader reader, ExpressNode parent)
    {
      do
      {
        ExpressNode node = FromReader(reader, parent);
        if (reader.IsContainer)
        {
          var child = new ExpressReader(reader);
          if (child.Next() && !child.Eof)
          {
            BuildTree_Recurse(child, node);
          }
        }
      } while (reader.NextSibling());
    }

    /// <summary>
    /// Unlisted record types yield null, and such records are left out of the tree because a node
    /// attaches itself only when constructed. ObjectSerialNumber and UnsignedLong both produce
    /// ExpressLeaf&lt;ulong&gt;, so only Type tells them apart.
    /// </summary>
    private static ExpressNode FromReader(ExpressReader reader, ExpressNode parent)
    {
      ExpressNode node = null;

      if (reader.IsContainer)
      {
        node = new ExpressContainer(parent);
      }
      else
      {
        switch (reader.Type)
        {
          case EExpress.eeExpressType_Bool:
            node = new ExpressLeaf<bool>(parent, reader.GetBool());
            break;
          case EExpress.eeExpressType_Byte:
            node = new ExpressLeaf<sbyte>(parent, reader.GetByte());
            break;
          case EExpress.eeExpressType_RGB:
            node = new ExpressLeaf<ColorArgb>(parent, reader.GetRgb());
            break;
          case EExpress.eeExpressType_GUID:
            node = new ExpressLeaf<Guid>(parent, reader.GetGuid());
            break;
          case EExpress.eeExpressType_Integer:
            node = new ExpressLeaf<int>(parent, reader.GetInteger());
            break;
          case EExpress.eeExpressType_Long:
            node = new ExpressLeaf<long>(parent, reader.GetLong());
            break;
          case EExpress.eeExpressType_ObjectSerialNumber:
            node = new ExpressLeaf<ulong>(parent, reader.GetObjectSerialNumber());
            break;
          case EExpress.eeExpressType_Point:
            node = new ExpressLeaf<Lib.Base.IntegerPoint>(parent, reader.GetPoint());
            break;
          case EExpress.eeExpressType_Rectangle:
            node = new ExpressLeaf<Lib.Base.IntegerRect>(parent, reader.GetRectangle());
            break;
          case EExpress.eeExpressType_Short:
            node = new ExpressLeaf<short>(parent, reader.GetShort());
            break;
          case EExpress.eeExpressType_Size:
            node = new ExpressLeaf<Lib.Base.IntegerSize>(parent, reader.GetSize());
            break;
          case EExpress.eeExpressType_String:
            node = new ExpressLeaf<string>(parent, reader.GetString());
            break;
          case EExpress.eeExpressType_UnsignedByte:
            node = new ExpressLeaf<byte>(parent, reader.GetUnsignedByte());
            break;
          case EExpress.eeExpressType_UnsignedInteger:
            node = new ExpressLeaf<uint>(parent, reader.GetUnsignedInteger());
            break;
          case EExpress.eeExpressType_UnsignedLong:
            node = new ExpressLeaf<ulong>(parent, reader.GetUnsignedLong());
            break;
          case EExpress.eeExpressType_UnsignedShort:
            node = new ExpressLeaf<ushort>(parent, reader.GetUnsignedShort());
            break;
          case EExpress.eeExpressType_ByteArray:
            node = new ExpressLeaf<byte[]>(parent, reader.GetByteArray());
            break;
          case EExpress.eeExpressType_Double:
            node = new ExpressLeaf<double>(parent, reader.GetDouble());
            break;
        }
      }

      if (node != null)
      {
        node.Id = reader.ContentId;
        node.Type = reader.Type;
        DecodeObjectId(reader, node);
      }

      return node;
    }

    /// <summary>
    /// The identifier type sits four bytes into the record's data. An UnsignedInteger identifier
    /// sets Index and an ObjectSerialNumber identifier sets Rsn. Any other type leaves Index at -1
    /// and Rsn at 0.
    /// </summary>
    private static void DecodeObjectId(ExpressReader reader, ExpressNode node)
    {
      switch (reader.IdentifierType)
      {
        case EExpress.eeExpressType_UnsignedInteger:
          node.Index = reader.IdentifierAsInteger;
          break;
        case EExpress.eeExpressType_ObjectSerialNumber:
          node.Rsn = reader.IdentifierAsLong;
          break;
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public abstract IEnumerator<ExpressNode> GetEnumerator();
  }
}
