using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
namespace vsmPanel.Lib.Controls.Wpf
{
	/// <summary>
	/// Named visual themes a control can be styled with.
	/// </summary>
	public enum Themes
	{
		OfficeBlack,
		OfficeBlue,
		OfficeSilver,
		AeroNormal,
		Classic,
		LunaHomestead,
		LunaNormal,
		LunaMetallic,
		Royale,
		Zune
	}
	/// <summary>
	/// Says what triggered a redraw, so a handler can limit work to the affected dimension.
	/// </summary>
	public enum RedrawHint
	{
		Manual,
		VerticalOffsetChanged,
		HorizontalOffsetChanged,
		WidthChanged,
		HeightChanged,
		SizeChanged
	}
	/// <summary>
	/// Handler delegates for the calendar's single-date, multi-date and display-mode change events.
	/// </summary>
	public delegate void SelectedDateChangedEventHandler(object sender, SelectedDateChangedEventArgs e);
	public delegate void SelectedDatesChangedEventHandler(object sender, SelectedDatesChangedEventArgs e);
	public delegate void DisplayModeChangedEventHandler(object sender, DisplayModeChangedEventArgs e);
	/// <summary>
	/// The type of display, a well known property of calendar
	/// </summary>
	public enum DisplayType
	{
		Month = 0,
		Year = 1,
		Decade = 2
	}
	/// <summary>
	/// Selection Type in a calendar can be a well known property of calendar
	/// </summary>
	public enum SelectionType
	{
		Single = 0,
		Multiple = 1,
		Week = 2,
	}
}
