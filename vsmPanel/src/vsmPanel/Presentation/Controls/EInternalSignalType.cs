namespace vsmPanel.Presentation.Controls
{
    /// <summary>
    /// Internal signal type of a signal (Signal.InternalSignalType); 0 marks a signal that is not
    /// internal.
    /// </summary>
    public enum EInternalSignalType
    {
        Unknown = 0
    }
}
