/*
 * Internal run modes; Standalone, value zero, is the default.
 */
namespace vsmPanel.Presentation
{
    internal enum RunMode
    {
        Standalone,
        Nested,
        Hidden,
        Demo
    };
}
