/*
 * Describes one collision on a channel: the collision span and the two clashing event nodes. It
 * picks a warning colour from the two nodes' priorities and sorts collisions by their start.
 */
using System;
using System.Windows.Media;
using vsmPanel.Data;

namespace vsmPanel.Presentation.Controls
{
    /// <summary>
    /// Component of conflict information to be presented to App user to warn them of a collision
    /// </summary>
    internal class CollisionNode : IComparable<CollisionNode>
    {
        public CollisionNode(SchedulingChannel channel, DateTime collisionBegin, DateTime collisionEnd, ScheduledEvent.Node node1, ScheduledEvent.Node node2)
        {
            this.Channel = channel;
            this.CollisionBegin = collisionBegin;
            this.CollisionEnd = collisionEnd;
            this.Node1 = node1;
            this.Node2 = node2;
        }
        public SchedulingChannel Channel { get; private set; }
        public DateTime CollisionBegin { get; private set; }
        public DateTime CollisionEnd { get; private set; }
        public ScheduledEvent.Node Node1 { get; private set; }
        public ScheduledEvent.Node Node2 { get; private set; }
        public SolidColorBrush SeverityColor {
            get
            {
                var criticalPriority = ScheduledEvent.EventPriority.CopProgram;
                // When both nodes are CopProgram, the colour depends on whether their own spans
                // truly overlap, measured from the later begin to the earlier end.
                if (Node1.Priority == criticalPriority && Node2.Priority == criticalPriority)
                {
                    DateTime startOfConflict = Node1.Begin > Node2.Begin ? Node1.Begin : Node2.Begin;
                    DateTime endOfConflict = Node1.End < Node2.End ? Node1.End : Node2.End;
                    var overlap = endOfConflict - startOfConflict;
                    // Zero or negative means the spans only touch or are apart, so the milder
                    // orange is used. For example, one ends at 10:00 and the other begins at
                    // 10:00.
                    if (overlap <= TimeSpan.Zero)
                    {
                        return new SolidColorBrush(Colors.DarkOrange);
                    }
                    else
                    {
                        return new SolidColorBrush(Colors.DarkRed);
                    }
                }
                else if (Node1.Priority == criticalPriority || Node2.Priority == criticalPriority)
                {
                    return new SolidColorBrush(Colors.DarkOrange);
                }
                else if (Node1.Priority == ScheduledEvent.EventPriority.Normal && Node2.Priority == ScheduledEvent.EventPriority.Normal)
                {
                    return new SolidColorBrush(Colors.DarkRed);
                }
                else
                {
                    // Any other pair, such as two DblCopProgram nodes, falls back to blue.
                    return new SolidColorBrush(Colors.DarkSlateBlue);
                }
            }
        }

        public int CompareTo(CollisionNode other)
        {
            // Orders by collision begin alone, so collisions that start at the same moment compare
            // equal.
            return CollisionBegin.CompareTo(other.CollisionBegin);
        }
    }
}
