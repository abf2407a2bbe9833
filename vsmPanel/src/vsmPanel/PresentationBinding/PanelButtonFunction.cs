namespace vsmPanel.PresentationBinding
{
    /// <summary>
    /// Button function codes that only the presentation layer acts on; compared with the wire
    /// number in PanelButton.Function.
    /// </summary>
    public enum PanelButtonFunction : ushort
    {
        /// <summary>
        /// A button that shows the state of its attached alarm. (inferred) The code is the first
        /// one in the gap of the wire numbering after ButtonFunction.InsertSignal.
        /// </summary>
        Alarm = 32837
    }
}
