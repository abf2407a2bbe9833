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
        Calendar,
        /// <summary>
        /// Fallback for an empty or unknown view type: the Windows Forms scheduling box.
        /// </summary>
        Task
    }
}
