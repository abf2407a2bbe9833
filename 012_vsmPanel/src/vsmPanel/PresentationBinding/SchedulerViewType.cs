namespace vsmPanel.PresentationBinding
{
    /// <summary>
    /// Selects the scheduler layout.
    /// </summary>
    public enum SchedulerViewType
    {
        Bar,
        List,
		AutomationBar,
		AutomationList,
        Calendar
    }
}
