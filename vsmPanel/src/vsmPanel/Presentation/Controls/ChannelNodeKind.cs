namespace vsmPanel.Presentation.Controls
{
    /// <summary>
    /// Determines the kind of data a channel node carries.
    /// </summary>
    enum ChannelNodeKind
    {
        /// <summary>
        /// Tells how a node's data is read.
        /// </summary>
        Channel,
        Collisions,
        Series
    }
}
