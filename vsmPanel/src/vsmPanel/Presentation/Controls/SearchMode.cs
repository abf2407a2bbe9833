/*
 * Search direction choices; Forward comes first and is the default.
 */
namespace vsmPanel.Presentation.Controls
{
    public enum SearchMode
    {
        Forward,
        Back,
        All
    }
}
