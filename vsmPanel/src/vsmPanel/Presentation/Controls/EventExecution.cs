/*
 * Internal three-valued enum ordered Past, Present, Future; Past is default.
 */
namespace vsmPanel.Presentation.Controls
{
    internal enum EventExecution
    {
        Past,
        Present,
        Future
    }
}
