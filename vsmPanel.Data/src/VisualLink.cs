  /*
   * Models the signal routing around one reference target as a graph of nodes placed on vertical
   * edges and horizontal layers for drawing. Reading an express tree fills physical and virtual
   * paths, keyed by node index. Each path is a chain of Signals that are shared by RSN and carry
   * up to 33 per-layer bound targets and sources, plus layer titles. BuildGraph walks path 0 of
   * the chosen kind and creates a node with two edges per signal. It then adds the bound
   * neighbours on their layers, links the remaining paths in through BuildGraph_ConnectNodes, and
   * finally spaces the edges horizontally. GetLayerY, CalcWidth and CalcHeight turn layers and
   * edge count into coordinates.
   */
  using global::System;
  using global::System.Collections;
  using global::System.Collections.Generic;
  using global::System.Linq;

  using vsmPanel.Transport;
  using vsmPanel.Lib.Collections;

  using RSN = global::System.UInt64;
  
  #nullable enable

  namespace vsmPanel.Data
  {
    public class VisualLink : DataObject
    {
      public enum RelativePosition { Left, Right }
      public const int NodeHeight = 35;

      /// <summary>
      /// Values of InternalSignalType read from the SignalHolder. A Start signal before and an End
      /// signal after a plain signal make that signal count as enclosed in a pool (see
      /// IsEnclosedInInternalSignals).
      /// </summary>
      private const int InternalTypeNone = 0;
      private const int InternalTypeEnd = 1;
      private const int InternalTypeStart = 2;

      /// <summary>
      /// One Signal object per RSN, reused by every path that contains it. The code checks indexer
      /// results for null, so a missing key is expected to yield null.
      /// </summary>
      private readonly IDictionary<ulong, Signal> _signals = new ReferenceHash<ulong, Signal>();
      /// <summary>
      /// Paths are keyed by the express node index; BuildGraph draws only key 0 directly, and
      /// BuildGraph_ConnectNodes links in all other keys.
      /// </summary>
      private readonly IDictionary<int, Path> _virtualPaths = new ReferenceHash<int, Path>();
      private readonly IDictionary<int, Path> _physicalPaths = new ReferenceHash<int, Path>();
      public LinkedList<SignalNode> _nodes = new LinkedList<SignalNode>();
      private readonly LinkedList<Edge> _edges = new LinkedList<Edge>();

      /// <summary>
      /// Side of each layer on which bound neighbours are drawn. Layer 0 is forced to Right at the
      /// start of BuildGraph.
      /// </summary>
      private RelativePosition[] _connectedTargetPositions;
      /// <summary>
      /// Shared titles: each Signal is read with a copy of them, and ReadSignal copies the result
      /// back.
      /// </summary>
      private string[] _layerTitles;

      private bool _virtualFlag = true;
      /// <summary>
      /// Horizontal gap between consecutive edges, and vertical step per titled layer.
      /// </summary>
      private int _edgeDistance = 80;
      private int _layerHeight = 60;

      public bool IsVirtual => _virtualFlag;

      public IEnumerable<SignalNode> Nodes => _nodes;
      public IEnumerable<Edge> Edges => _edges;
      public RelativePosition[] ConnectedTargetPositions => _connectedTargetPositions;

      public ulong ReferenceTargetRsn { get; private set; }

      private bool _displayIdentifierFlag;

      public bool DisplayIdentifier {
        get => _displayIdentifierFlag;
        set => _displayIdentifierFlag = value;
      }

      public sealed class Signal : DataObject
      {
        /// <summary>
        /// Slot 0 holds the main signal in the graph; ReadEntry fills slots 1 to 32 from entry
        /// index + 1.
        /// </summary>
        public const int MaxBoundSignals = 33;

        /// <summary>List of layer names.</summary>
        public string[] LayerTitles { get; private set; }
        /// <summary>List of signals, which are sources for it</summary>
        public ulong[] BoundSources { get; private set; }
        /// <summary>List of signals, which are targets for it</summary>
        public ulong[] BoundTargets { get; private set; }
        /// <summary>Number of bounded sources</summary>
        public int BoundSourcesCount { get; private set; }
        /// <summary>Numbers of bounded targets</summary>
        public int BoundTargetsCount { get; private set; }
        /// <summary>Signal types for BoundTargets</summary>
        public BoundSignalType[] BoundTargetTypes { get; private set; }
        /// <summary>Signal types for BoundSources</summary>
        public BoundSignalType[] BoundSourceTypes { get; private set; }

        public void ReadExpress(ExpressNode node, IRefreshableCollector collector, string[] aLayerTitles)
        {
          // The titles are copied so that ReadEntry edits a private array; VisualLink copies it
          // back after reading.
          LayerTitles = new string[aLayerTitles.Length];
          Array.Copy(aLayerTitles, LayerTitles, aLayerTitles.Length);
          ReadExpress(node, collector);
        }

        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
          return visitor.Visit(this, state);
        }

        /// <summary>
        /// Each container allocates fresh arrays, so re-reading drops the bindings of the previous
        /// read.
        /// </summary>
        protected override bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
        {
          switch (node.Id)
          {
            case EExpress.moxaNoti:
              BoundTargets = new ulong[MaxBoundSignals];
              BoundTargetTypes = new BoundSignalType[MaxBoundSignals];
              ReadBoundTargetSignals(node, collector);
              break;
            case EExpress.moxaNono:
              BoundSources = new ulong[MaxBoundSignals];
              BoundSourceTypes = new BoundSignalType[MaxBoundSignals];
              ReadBoundSourceSignals(node, collector);
              break;
            default:
              return base.ReadExpressContainer(node, collector);
          }

          return true;
        }
        private void ReadBoundTargetSignals(ExpressNode node, IRefreshableCollector collector)
        {
          var index = 0;
          foreach (var childNode in node.Where(childNode => childNode.Id == EExpress.moxaNotiMi))
          {
            ReadEntry(childNode, collector, BoundTargets, BoundTargetTypes);
            index++;
          }
          // The count is the number of moxaNotiMi children, including entries that ReadEntry
          // ignores for being out of range.
          BoundTargetsCount = index;
        }
        private void ReadBoundSourceSignals(ExpressNode node, IRefreshableCollector collector)
        {
          var index = 0;
          foreach (var childNode in node.Where(childNode => childNode.Id == EExpress.moxaNotiMi))
          {
            ReadEntry(childNode, collector, BoundSources, BoundSourceTypes);
            index++;
          }
          BoundSourcesCount = index;
        }

        /// <summary>
        /// Writes the entry at slot node.Index + 1. For example, index 0 goes to slot 1, while
        /// index 32 gives slot 33, which is not below 33 and is ignored. The child kind decides the
        /// type (SendeempfRsn gives Target, AvRsn gives Source), whichever array is being filled.
        /// </summary>
        private void ReadEntry(ExpressNode node, IRefreshableCollector collector, IList<ulong> signals, IList<BoundSignalType> signalTypes)
        {
          int index = node.Index + 1;
          if (index < signals.Count)
          {
            foreach (var childNode in node)
            {
              switch (childNode.Id)
              {
                case EExpress.moxaNotiMiMwnSendeempfRsn:
                  signals[index] = childNode.GetValue<RSN>();
                  signalTypes[index] = BoundSignalType.Target;
                  break;
                case EExpress.moxaNotiMiMwnAvRsn:
                  signals[index] = childNode.GetValue<RSN>();
                  signalTypes[index] = BoundSignalType.Source;
                  break;
                case EExpress.moxaNotiMiMwnSnameNiveau:
                  // LayerTitles stays null when the Signal was read through the overload that
                  // takes no titles.
                  if (LayerTitles != null)
                  {
                    LayerTitles[index] = childNode.GetValue<string>();
                  }
                  break;
              }
            }
          }
        }
      }

      /// <summary>
      /// One drawn node. LayerIndex is -1 while BuildGraph_ConnectNodes has not yet placed it, and
      /// Rsn is 0 for a collapsed pool. ConnectedTarget and ConnectedSource form the chain along a
      /// path.
      /// </summary>
      public sealed class SignalNode
      {
        public SignalNode(RSN rsn, int layerIndex)
        {
          Rsn = rsn;
          LayerIndex = layerIndex;
        }

        public RSN Rsn { get; }
        public int LayerIndex { get; set; }
        public bool CanHaveSources { get; set; }

        public BoundSignalType SignalType { get; set; }

        public Edge LeftEdge { get; set; }
        public Edge RightEdge { get; set; }

        public SignalNode? ConnectedSource { get; set; }
        public SignalNode? ConnectedTarget { get; set; }

        public string? PoolName { get; set; }

        public override string ToString()
        {
          return $"{Rsn:X8}: {SignalType}, Layer {LayerIndex}";
        }
      }

      /// <summary>
      /// Ordered signals taken from the moxaNotiMiMw children. Each one is resolved through the
      /// owning VisualLink, so it is the shared Signal for its RSN.
      /// </summary>
      public sealed class Path : DataObject
      {
        private readonly VisualLink _visualLink;

        public Path(VisualLink visualLink)
        {
          Signals = new LinkedList<Signal>();
          _visualLink = visualLink;
        }

        public LinkedList<Signal> Signals { get; }

        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
          return visitor.Visit(this, state);
        }

        protected override bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
        {
          if (node.Id == EExpress.moxaNotiMiMw)
          {
            Signals.AddLast(_visualLink.ReadSignal(node, collector));
          }
          else
          {
            return base.ReadExpressContainer(node, collector);
          }
          return true;
        }
      }

      /// <summary>
      /// A vertical column with one node slot per layer. Position is assigned at the end of
      /// BuildGraph.
      /// </summary>
      public sealed class Edge
      {
        public SignalNode?[] Nodes { get; }

        public bool HasNodes => Nodes.Any(node => node != null);

        public int Position { get; set; }

        public Edge()
        {
          Nodes = new SignalNode[Signal.MaxBoundSignals];
        }
      }

      public void BuildGraph(bool useVirtualPaths, bool isPoolingVisible, SignalHolder signals,
                             LayerInfoPoolHandleHolder pools, bool isPoolingLogicEnabled)
      {
        // Resets the graph and rebuilds it from path 0. If that path is missing, only the reset
        // happens.
        var paths = useVirtualPaths ? _virtualPaths : _physicalPaths;
        var path = paths[0];
        SignalNode node;
        SignalNode? prevNode = null;

        _nodes.Clear();
        _edges.Clear();
        _connectedTargetPositions = new RelativePosition[Signal.MaxBoundSignals];
        _virtualFlag = useVirtualPaths;
        _connectedTargetPositions[0] = RelativePosition.Right;

        if (path == null)
        {
          return;
        }

        // sigNode is advanced inside the loop as well, to skip the partner of a collapsed pool.
        for (var sigNode = path.Signals.First; sigNode != null; sigNode = sigNode.Next)
        {
          var sig = sigNode.Value;
          var isPool = false;
          string? poolName = null;

          // Pool handling. With signals A, S(Start), X(None), E(End), B and pooling visible: S is
          // dropped because its next is plain, X is kept with the pool name and E is skipped. With
          // S followed directly by E, a single node with RSN 0 stands for both. When pooling is
          // not visible, S, X and E are all dropped.
          var internalSignal = signals[sig.Rsn];
          if (internalSignal != null && isPoolingLogicEnabled)
          {
            if (internalSignal.InternalSignalType != InternalTypeNone)
            {
              if (!isPoolingVisible || sigNode.Next == null ||
                  GetInternalSignalType(sigNode.Next.Value.Rsn, signals) == InternalTypeNone)
              {
                continue;
              }

              isPool = true;
              var poolObject = pools[internalSignal.PoolRsn];
              if (poolObject != null)
              {
                poolName = poolObject.SignalPoolName;
              }

              sigNode = sigNode.Next;
            }
            else if (IsEnclosedInInternalSignals(sigNode.Previous, sigNode.Next, signals, pools, ref poolName))
            {
              if (!isPoolingVisible)
              {
                continue;
              }

              sigNode = sigNode.Next;
            }
          }

          // A pool node gets RSN 0 so that it never matches a real signal in FindNode.
          node = new SignalNode(isPool ? 0 : sig.Rsn, 0) { PoolName = poolName };

          var leftEdge = new Edge();
          var rightEdge = new Edge();

          var leftLinkedEdge = new LinkedListNode<Edge>(leftEdge);
          var rightLinkedEdge = new LinkedListNode<Edge>(rightEdge);

          // Both edges are prepended, so edges run from the last path signal to the first. The one
          // added second, stored as the node's LeftEdge, sits just before its RightEdge. The main
          // node occupies slot 0 of its LeftEdge.
          _edges.AddFirst(leftLinkedEdge);
          _edges.AddFirst(rightLinkedEdge);

          node.RightEdge = leftEdge;
          node.LeftEdge = rightEdge;
          _nodes.AddLast(node);
          rightEdge.Nodes[0] = node;
          // The previous signal in the path becomes this node's target, and this node becomes its
          // source.
          node.ConnectedTarget = prevNode;
          if (prevNode != null)
          {
            prevNode.ConnectedSource = node;
            prevNode.SignalType |= BoundSignalType.Target;
            node.SignalType = BoundSignalType.Source;
          }

          Edge? middleEdgeRight = null, middleEdgeLeft = null;
          // Only a signal with both sources and targets gets middle edges. The two AddAfter calls
          // give the order LeftEdge, middleEdgeRight, middleEdgeLeft, RightEdge, so targets span
          // the first pair and sources the last pair.
          if (sig.BoundSourcesCount > 0 && sig.BoundTargetsCount > 0)
          {
            middleEdgeLeft = new Edge();
            _edges.AddAfter(rightLinkedEdge, middleEdgeLeft);
            middleEdgeRight = new Edge();
            _edges.AddAfter(rightLinkedEdge, middleEdgeRight);
          }

          for (var layer = 0; layer < Signal.MaxBoundSignals; layer++)
          {
            SignalNode? target = null, source = null;
            if (sig.BoundTargets != null && sig.BoundTargets[layer] != 0)
            {
              target = new SignalNode(sig.BoundTargets[layer], layer);
              _nodes.AddLast(target);
              target.LeftEdge = rightEdge;
              target.RightEdge = middleEdgeRight != null ? middleEdgeRight : leftEdge;
              target.SignalType = sig.BoundTargetTypes[layer];

              // A later source on the same layer overwrites the side recorded for the target.
              if (target.SignalType == BoundSignalType.Target)
              {
                _connectedTargetPositions[layer] = RelativePosition.Right;
              }
              else
              {
                _connectedTargetPositions[layer] = RelativePosition.Left;
              }
              target.LeftEdge.Nodes[layer] = target;
            }

            if (sig.BoundSources != null && sig.BoundSources[layer] != 0)
            {
              source = new SignalNode(sig.BoundSources[layer], layer);
              _nodes.AddLast(source);
              source.LeftEdge = middleEdgeLeft != null ? middleEdgeLeft : rightEdge;
              source.RightEdge = leftEdge;
              source.SignalType = sig.BoundSourceTypes[layer];

              if (source.SignalType == BoundSignalType.Source)
              {
                _connectedTargetPositions[layer] = RelativePosition.Right;
                source.CanHaveSources = false;
              }
              else
              {
                _connectedTargetPositions[layer] = RelativePosition.Left;
              }

              // When a layer binds the same RSN as both target and source, one node is kept. The
              // source takes over the target's edge slot and both type flags, and the target is
              // removed from _nodes.
              if (target != null && target.Rsn == source.Rsn)
              {
                _nodes.Remove(target);
                source.LeftEdge.Nodes[layer] = null;
                source.LeftEdge = target.LeftEdge;
                source.SignalType |= target.SignalType;
              }
              source.LeftEdge.Nodes[layer] = source;
            }
          }

          // The middle edges are dropped when no source stayed on middleEdgeLeft, for example
          // after every source merged with its target.
          if (middleEdgeLeft != null && !middleEdgeLeft.HasNodes)
          {
            _edges.Remove(middleEdgeRight);
            _edges.Remove(middleEdgeLeft);
          }

          prevNode = node;
        }

        BuildGraph_ConnectNodes(paths);

        // Edges are spaced in list order. For example, four edges get 0, 80, 160 and 240.
        var pos = 0;
        foreach (var edge in _edges)
        {
          edge.Position = pos;
          pos += _edgeDistance;
        }
      }

      /// <summary>
      /// Layer 0 is at 0. A higher layer starts one step down plus one step per titled layer below
      /// it; with titles on layers 1 and 3, layer 4 gives 60 + 120 = 180. This needs _layerTitles,
      /// which ReadExpressOverride allocates.
      /// </summary>
      public int GetLayerY(int layer)
      {
        var y = 0;
        if (layer > 0)
          y += _layerHeight;

        for (var i = 0; i < layer; i++)
        {
          if (_layerTitles[i] != null)
          {
            y += _layerHeight;
          }
        }

        return y;
      }

      /// <summary>
      /// The span from the first to the last edge. With no edges it gives -80.
      /// </summary>
      public int CalcWidth()
      {
        return (_edges.Count - 1) * _edgeDistance;
      }

      public int CalcHeight()
      {
        return GetLayerY(Signal.MaxBoundSignals);
      }

      public override string ToString()
      {
        return $"{Rsn:X8}";
      }

      public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
      {
        return visitor.Visit(this, state);
      }

      /// <summary>
      /// Each read rebuilds the paths and clears the graph. The signal cache is emptied only if
      /// some cached signal has BoundSources, so signals read without a moxaNono container survive.
      /// </summary>
      protected override void ReadExpressOverride(ExpressNode node, IRefreshableCollector collector)
      {
        _physicalPaths.Clear();
        _virtualPaths.Clear();
        _nodes.Clear();
        _edges.Clear();
        _connectedTargetPositions = new RelativePosition[Signal.MaxBoundSignals];
        _layerTitles = new string[Signal.MaxBoundSignals];

        if (_signals.Values.Any(signal => signal.BoundSources != null))
        {
          _signals.Clear();
        }

        base.ReadExpressOverride(node, collector);

        // After reading, layer titles are pruned against virtual path 0.
        var path = _virtualPaths[0];
        if (path != null)
        {
          RemoveUnusedLayers(path);
        }
      }

      protected override bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
      {
        switch (node.Id)
        {
          case EExpress.moxaNotiMiP:
            ReadPath(node, collector, false);
            break;
          case EExpress.moxaNotiMiV:
            ReadPath(node, collector, true);
            break;
          default:
            return base.ReadExpressContainer(node, collector);
        }

        return true;
      }

      protected override bool ReadExpressAttribute(ExpressNode node)
      {
        if (node.Id == EExpress.moxaNotiMiPPwnZbud)
        {
          ReferenceTargetRsn = node.GetValue<RSN>();
        }
        else
        {
          return base.ReadExpressAttribute(node);
        }

        return true;
      }

      /// <summary>
      /// Within one read, a repeated index reuses the same Path, which appends to its Signals.
      /// </summary>
      private void ReadPath(ExpressNode node, IRefreshableCollector collector, bool virtualFlag)
      {
        var paths = virtualFlag ? _virtualPaths : _physicalPaths;
        var index = node.Index;

        var path = paths[index];
        if (path == null)
        {
          path = new Path(this);
          paths[index] = path;
        }

        path.ReadExpress(node, collector);
      }

      /// <summary>
      /// Each signal is read with the current titles, and its result becomes the new shared titles.
      /// A later signal therefore overwrites any slot it names.
      /// </summary>
      private Signal ReadSignal(ExpressNode node, IRefreshableCollector collector)
      {
        var rsn = node.Rsn;
        var signal = _signals[rsn];
        if (signal == null)
        {
          signal = new Signal();
          _signals[rsn] = signal;
        }

        signal.ReadExpress(node, collector, _layerTitles);
        Array.Copy(signal.LayerTitles, _layerTitles, _layerTitles.Length);

        return signal;
      }

      private int GetInternalSignalType(RSN signalRsn, SignalHolder signals)
      {
        var sig = signals[signalRsn];
        if (sig != null)
        {
          return sig.InternalSignalType;
        }
        return InternalTypeNone;
      }

      /// <summary>
      /// Returns true only for a Start previous signal and an End next signal. poolName is set from
      /// the Start's pool when that pool is known, and is left unchanged otherwise.
      /// </summary>
      private bool IsEnclosedInInternalSignals(LinkedListNode<Signal>? previous, LinkedListNode<Signal>? next,
                                               SignalHolder signals, LayerInfoPoolHandleHolder pools, ref string? poolName)
      {
        if (previous != null)
        {
          var prevSignal = signals[previous.Value.Rsn];
          if (prevSignal != null && prevSignal.InternalSignalType == InternalTypeStart)
          {
            if (next != null && GetInternalSignalType(next.Value.Rsn, signals) == InternalTypeEnd)
            {
              var poolObject = pools[prevSignal.PoolRsn];
              if (poolObject != null)
              {
                poolName = poolObject.SignalPoolName;
              }
              return true;
            }
          }
        }
        return false;
      }

      /// <summary>
      /// A titled layer loses its title when no signal in the path binds, on that layer, an RSN
      /// other than its own.
      /// </summary>
      private void RemoveUnusedLayers(Path path)
      {
        for (var layer = 0; layer < Signal.MaxBoundSignals; layer++)
        {
          if (_layerTitles != null && _layerTitles[layer] != null)
          {
            var layerInUse = true;
            foreach (var signal in path.Signals)
            {
              if (signal.BoundTargets != null && signal.BoundTargets[layer] != 0 && signal.BoundTargets[layer] != signal.Rsn)
                layerInUse = false;
              if (signal.BoundSources != null && signal.BoundSources[layer] != 0 && signal.BoundSources[layer] != signal.Rsn)
                layerInUse = false;
            }
            if (layerInUse)
            {
              _layerTitles[layer] = null;
            }
          }
        }
      }

      /// <summary>
      /// Returns the first node with this RSN that shares at least one type flag; for example,
      /// Target|Source matches a Target query. A layerIndex of -1 matches any layer.
      /// </summary>
      private SignalNode? FindNode(RSN rsn, int layerIndex, BoundSignalType signalType)
      {
        var results = _nodes.Where(node => node.Rsn == rsn)
                            .Where(node => node.LayerIndex == layerIndex || layerIndex == -1)
                            .Where(node => (node.SignalType & signalType) != 0);
        return results.FirstOrDefault();
      }

      private SignalNode? FindNode(RSN rsn, BoundSignalType signalType)
      {
        return FindNode(rsn, -1, signalType);
      }

      /// <summary>
      /// Paths other than 0 are chained onto the existing graph. The first signal is matched only
      /// among Target-flagged nodes on any layer, and once a match is found, later lookups use its
      /// layer. Signals without a match become new nodes with layer -1.
      /// </summary>
      private void BuildGraph_ConnectNodes(IDictionary<int, Path> paths)
      {
        var uniqueNodes = new Dictionary<SignalNode, bool>();

        foreach (var pathPair in paths)
        {
          if (pathPair.Key != 0)
          {
            var path = pathPair.Value;

            var layerIndex = -1;
            SignalNode node, prevNode = null, firstNode = null;

            foreach (var sig in path.Signals)
            {
              node = FindNode(sig.Rsn, layerIndex, firstNode == null ? BoundSignalType.Target : BoundSignalType.All);
              if (node == null)
              {
                node = new SignalNode(sig.Rsn, -1);

                _nodes.AddLast(node);
              }
              else
              {
                layerIndex = node.LayerIndex;
              }

              node.ConnectedTarget = prevNode;

              if (prevNode != null)
              {
                prevNode.ConnectedSource = node;
                prevNode.SignalType |= BoundSignalType.Target;
                node.SignalType |= BoundSignalType.Source;
              }

              prevNode = node;

              if (firstNode == null)
              {
                firstNode = node;
              }
            }

            // The visited set stops the walk when reused nodes make the ConnectedSource links
            // loop.
            uniqueNodes.Clear();

            node = firstNode;
            for (; node != null; node = node.ConnectedSource)
            {
              if (uniqueNodes.ContainsKey(node) && uniqueNodes[node])
              {
                break;
              }
              uniqueNodes[node] = true;
              // An unplaced node takes the last matched layer. Its side comes from its target or,
              // when it has none, from its source.
              if (node.LayerIndex == -1)
              {
                var position = RelativePosition.Left;
                Edge? edge = null;

                node.LayerIndex = layerIndex;
                if (node.ConnectedTarget != null)
                {
                  position = GetConnectedSignalPosition(node.ConnectedTarget, node);
                  if (position == RelativePosition.Left)
                  {
                    edge = node.ConnectedTarget.LeftEdge;
                  }
                  else
                  {
                    edge = node.ConnectedTarget.RightEdge;
                  }
                }
                else if (node.ConnectedSource != null)
                {
                  position = GetConnectedSignalPosition(node.ConnectedSource, node);
                  if (position == RelativePosition.Left)
                  {
                    edge = node.ConnectedSource.LeftEdge;
                  }
                  else
                  {
                    edge = node.ConnectedSource.RightEdge;
                  }
                }

                // With no neighbour the edge stays null, no list entry matches, and the node keeps
                // only its layer.
                var rightLinkedEdge = _edges.Find(edge);
                if (rightLinkedEdge != null)
                {
                  var freeEdge = GetNextFreeEdge(rightLinkedEdge, node.LayerIndex, position == RelativePosition.Right);
                  LinkedListNode<Edge> rightNextEdge;
                  if (freeEdge != null)
                  {
                    rightNextEdge = freeEdge.Next;
                  }
                  else
                  {
                    freeEdge = new LinkedListNode<Edge>(new Edge());
                    rightNextEdge = new LinkedListNode<Edge>(new Edge());

                    // Left inserts before the neighbour's edge, giving free, next, neighbour.
                    // Right inserts after it twice, giving neighbour, free, next.
                    if (position == RelativePosition.Left)
                    {
                      _edges.AddBefore(rightLinkedEdge, freeEdge);
                      _edges.AddBefore(rightLinkedEdge, rightNextEdge);
                    }
                    else
                    {
                      _edges.AddAfter(rightLinkedEdge, rightNextEdge);
                      _edges.AddAfter(rightLinkedEdge, freeEdge);
                    }
                  }

                  node.LeftEdge = freeEdge.Value;
                  node.RightEdge = rightNextEdge.Value;
                  freeEdge.Value.Nodes[node.LayerIndex] = node;
                }
              }
            }
          }
        }
      }

      /// <summary>
      /// Skips empty edges in the given direction. At the first edge that holds any node it returns
      /// that edge if the layer slot is free, and otherwise returns null.
      /// </summary>
      private LinkedListNode<Edge>? GetNextFreeEdge(LinkedListNode<Edge> start, int layer, bool isRight)
      {
        if (isRight)
        {
          for (var edge = start.Next; edge != null; edge = edge.Next)
          {
            if (edge == start) break;
            if (edge.Value.HasNodes)
            {
              if (edge.Value.Nodes[layer] != null)
                break;

              return edge;
            }
          }
        }
        else
        {
          for (var edge = start.Previous; edge != null; edge = edge.Previous)
          {
            if (edge == start) break;
            if (edge.Value.HasNodes)
            {
              if (edge.Value.Nodes[layer] != null)
                break;

              return edge;
            }
          }
        }
        return null;
      }

      /// <summary>
      /// If the connected node is exactly Target, the layer's stored side is used; otherwise the
      /// opposite side is used. A layer outside 0..32, such as -1, gives Left.
      /// </summary>
      private RelativePosition GetConnectedSignalPosition(SignalNode node, SignalNode connected)
      {
        if (node.LayerIndex >= 0 && node.LayerIndex < _connectedTargetPositions.Length)
        {
          if (connected.SignalType == BoundSignalType.Target)
            return _connectedTargetPositions[node.LayerIndex];

          if (_connectedTargetPositions[node.LayerIndex] == RelativePosition.Left)
            return RelativePosition.Right;

          return RelativePosition.Left;
        }

        return RelativePosition.Left;
      }
    }
  }
