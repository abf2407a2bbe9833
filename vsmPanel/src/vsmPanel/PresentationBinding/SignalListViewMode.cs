namespace vsmPanel.PresentationBinding
{
    /// <summary>
    /// Sets which signals the list shows.
    /// </summary>
    public enum SignalListViewMode
    {
        Mixed,
        Sources,
        Targets,
        PseudoDevices,
        SourcesDragSource
    }

    /// <summary>
    /// Sets which selection a drag and drop of a pseudo device also makes.
    /// </summary>
    public enum SignalListPseudoDeviceUseMode
    {
        DragAndDrop,
        DragAndDropTargetSelection,
        DragAndDropTargetSourceSelection,
        /// <summary>No drag and drop: the list only shows the pseudo devices, unhighlighted.</summary>
        None
    }
}
