/*
 * Calendar view granularities; Day, value zero, is the default.
 */
namespace vsmPanel.Presentation.Controls
{
    enum CalendarViewMode
    {
        Day,
        Week,
        Month
    }
}
