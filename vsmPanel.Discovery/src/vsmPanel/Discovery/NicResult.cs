namespace vsmPanel.Discovery
{
    /// <summary>
    /// Numbered as the return values of the WMI adapter configuration methods.
    /// </summary>
    public enum NicResult
    {
        Done = 0,
        RebootRequired = 1
    }
}
