/*
 * Public Past, Present, Future enum with the same member order as EventExecution.
 */
namespace vsmPanel.Presentation.Controls
{
    public enum TimeDisposition
    {
        Past,
        Present,
        Future
    }
}
