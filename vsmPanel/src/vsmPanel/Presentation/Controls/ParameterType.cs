namespace vsmPanel.Presentation.Controls
{
    /// <summary>
    /// Type codes of the gadget parameter attached to a panel button (PanelButton.ParameterType).
    /// </summary>
    public enum ParameterType
    {
        /// <summary>
        /// A writable gadget value edited as text inline on the button (see
        /// PanelButtonProxy.IsInlineEditable).
        /// </summary>
        Gadget = 3
    }
}
