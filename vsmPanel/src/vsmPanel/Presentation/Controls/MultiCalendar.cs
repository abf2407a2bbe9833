/*
 * Presents two templated Calendar parts as one control, with the second kept one month after the
 * first. DisplayDate is template-bound into the first calendar. Each calendar's DisplayDateChanged
 * handler moves the other by one month while the opposite handler is detached, so the pair cannot
 * bounce changes back and forth. Selection changes from either calendar are re-raised as this
 * control's bubbling SelectedDatesChanged routed event, except while SelectRange has silencing
 * switched on. Until OnApplyTemplate has found the parts, SelectRange and the handlers leave the
 * calendars untouched.
 */
namespace vsmPanel.Presentation.Controls;

using Lanrotor.Common.Validation;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using vsmPanel.Lib.Controls.Wpf.Extensions;

/// <summary>
/// Both parts are optional: each use checks for null or is hooked up only when the part was found.
/// </summary>
[TemplatePart(Name = "PART_Calendar1", Type = typeof(Calendar))]
[TemplatePart(Name = "PART_Calendar2", Type = typeof(Calendar))]
public class MultiCalendar : Control
{
    #region Static Fields
    /// <summary>
    /// Shares Calendar's DisplayDate property and its default value; the first calendar's
    /// DisplayDate is template-bound to it, and the second calendar follows one month later.
    /// </summary>
    public static readonly DependencyProperty DisplayDateProperty =
        Calendar.DisplayDateProperty.AddOwner(typeof(MultiCalendar),
            new FrameworkPropertyMetadata(Calendar.DisplayDateProperty.DefaultMetadata.DefaultValue,
                    (obj, e) =>
                    {
                    }));
    /// <summary>
    /// Bubbling routed event that carries the removed and added dates from whichever inner calendar
    /// changed.
    /// </summary>
    public static readonly RoutedEvent SelectedDatesChangedEvent =
       EventManager.RegisterRoutedEvent("SelectedDatesChanged",
           RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler),
           typeof(MultiCalendar));
    /// <summary>
    /// Passed to the first calendar's CalendarDayButtonStyle in OnApplyTemplate; the two Second…
    /// styles go to the second calendar's day-button and item styles.
    /// </summary>
    public static readonly DependencyProperty FirstCalendarDayButtonStyleProperty =
        DependencyProperty.Register("FirstCalendarDayButtonStyle", typeof(Style),
            typeof(MultiCalendar), new FrameworkPropertyMetadata(null));
    public static readonly DependencyProperty SecondCalendarDayButtonStyleProperty =
        DependencyProperty.Register("SecondCalendarDayButtonStyle", typeof(Style),
            typeof(MultiCalendar), new FrameworkPropertyMetadata(null));
    public static readonly DependencyProperty SecondCalendarItemStyleProperty =
        DependencyProperty.Register("SecondCalendarItemStyle", typeof(Style),
            typeof(MultiCalendar), new FrameworkPropertyMetadata(null));
    #endregion Static Fields

    #region Constructors
    static MultiCalendar()
    {
        // Makes WPF look up the theme style keyed by this type, which supplies the template
        // holding the two calendar parts.
        DefaultStyleKeyProperty.OverrideMetadata(typeof (MultiCalendar), new FrameworkPropertyMetadata(typeof (MultiCalendar)));
    }
  
    public MultiCalendar ()
    {
        // Starts on the current month; this local value overrides the property's default.
        DisplayDate = DateTime.Now;
    }
    #endregion Constructors

    #region Events
    /// <summary>
    /// Goes through AddHandler so that handlers attached on ancestor elements also receive the
    /// routed event.
    /// </summary>
    public event SelectionChangedEventHandler SelectedDatesChanged
    {
        add
        {
            AddHandler(SelectedDatesChangedEvent, value);
        }
        remove
        {
            RemoveHandler(SelectedDatesChangedEvent, value);
        }
    }
    #endregion Events

    #region Properties
    public DateTime DisplayDate
    {
        get => (DateTime)GetValue (DisplayDateProperty);
        set => SetValue (DisplayDateProperty, value);
    }
    public Style FirstCalendarDayButtonStyle
    {
        get => (Style)GetValue(FirstCalendarDayButtonStyleProperty);
        set => SetValue(FirstCalendarDayButtonStyleProperty, value);
    }

    public Style SecondCalendarDayButtonStyle
    {
        get => (Style)GetValue(SecondCalendarDayButtonStyleProperty);
        set => SetValue(SecondCalendarDayButtonStyleProperty, value);
    }

    public Style SecondCalendarItemStyle
    {
        get => (Style)GetValue(SecondCalendarItemStyleProperty);
        set => SetValue(SecondCalendarItemStyleProperty, value);
    }
    #endregion Properties

    #region Member Functions
    /// <summary>
    /// Adds start through end to both calendars' selections; an end before start fails
    /// Contract.Argument. The previous silent flag is saved and restored rather than reset to
    /// false, so a nested call cannot switch notifications back on early. With isSilent false, each
    /// calendar present reports its own change, so handlers may be notified twice.
    /// </summary>
    public void SelectRange ( DateTime start, DateTime end, bool isSilent )
    {
        Contract.Argument(end >= start, "invalid range");
        bool wasSilentEnabled = _isSilentSelectionEnabled;
        _isSilentSelectionEnabled = isSilent;
        _calendar1?.SelectedDates.AddRange(start, end);
        _calendar2?.SelectedDates.AddRange(start, end);
        _isSilentSelectionEnabled = wasSilentEnabled;
    }

    public override void OnApplyTemplate ()
    {
        base.OnApplyTemplate ();

        // Unhooks the parts of an earlier template, so that after re-templating the control no
        // longer reacts to or binds the old calendars.
        if ( _calendar1 != null )
        {
            _calendar1.DisplayDateChanged 		-= calendar1_DisplayDateChanged;
            _calendar1.SelectedDatesChanged 	-= calendar1_SelectedDatesChanged;
            _calendar1.ClearBinding				( Calendar.DisplayDateProperty );
			_calendar1.ClearBinding				( BackgroundProperty );
			_calendar1.ClearBinding				( ForegroundProperty );
			_calendar1.ClearBinding				( Calendar.CalendarDayButtonStyleProperty );
		}
        if (_calendar2 != null)
        {
            _calendar2.SelectedDatesChanged     -= calendar2_SelectedDatesChanged;
			_calendar2.ClearBinding				( BackgroundProperty );
			_calendar2.ClearBinding				( ForegroundProperty );
			_calendar2.ClearBinding				( Calendar.CalendarDayButtonStyleProperty );
			_calendar2.ClearBinding				( Calendar.CalendarItemStyleProperty );
        }

		// The as cast leaves a field null when its part is missing or is not a Calendar.
		_calendar1							= GetTemplateChild ("PART_Calendar1") as Calendar;
		_calendar2							= GetTemplateChild ("PART_Calendar2") as Calendar;

		if (_calendar1 != null)
		{
			_calendar1.DisplayDateChanged 		+= calendar1_DisplayDateChanged;
			_calendar1.SelectedDatesChanged		+= calendar1_SelectedDatesChanged;

            // Only the first calendar binds DisplayDate; the second gets its month from
            // calendar1_DisplayDateChanged.
            _calendar1.SetTemplateBinding       (Calendar.DisplayDateProperty, "DisplayDate");
			_calendar1.SetTemplateBinding		( BackgroundProperty, "Background" );
			_calendar1.SetTemplateBinding		( ForegroundProperty, "Foreground" );
			_calendar1.SetTemplateBinding		( Calendar.CalendarDayButtonStyleProperty, "FirstCalendarDayButtonStyle" );

			// SingleRange allows one contiguous selection per calendar, which is the shape
			// SelectRange adds.
			_calendar1.SelectionMode			= CalendarSelectionMode.SingleRange;
		}
		if (_calendar2 != null)
		{
			_calendar2.DisplayDateChanged       += calendar2_DisplayDateChanged;
			_calendar2.SelectedDatesChanged		+= calendar2_SelectedDatesChanged;

			_calendar2.SetTemplateBinding		( BackgroundProperty, "Background" );
			_calendar2.SetTemplateBinding		( ForegroundProperty, "Foreground" );
			_calendar2.SetTemplateBinding		( Calendar.CalendarDayButtonStyleProperty, "SecondCalendarDayButtonStyle" );
			_calendar2.SetTemplateBinding		( Calendar.CalendarItemStyleProperty, "SecondCalendarItemStyle" );

			_calendar2.SelectionMode			= CalendarSelectionMode.SingleRange;
		}
	}
	#endregion Member Functions

	#region Event Handlers
	/// <summary>
	/// Example: the first calendar moves to 15 Mar and the second is set to 15 Apr. The second
	/// calendar's handler is detached during that set so it does not push DisplayDate back. A null
	/// AddedDate is ignored.
	/// </summary>
	private void calendar1_DisplayDateChanged(object sender, CalendarDateChangedEventArgs e)
    {
        if (_calendar2 != null)
        {
            if (e.AddedDate is { } date)
            {
                _calendar2.DisplayDateChanged -= calendar2_DisplayDateChanged;
                _calendar2.DisplayDate = date.AddMonths(1);
                _calendar2.DisplayDateChanged += calendar2_DisplayDateChanged;
            }
        }
    }
    /// <summary>
    /// Paging the second calendar moves this control's DisplayDate one month back, e.g. 10 Jun
    /// gives 10 May, which reaches the first calendar through the template binding. The first
    /// calendar's handler is detached meanwhile so it does not set the second calendar again.
    /// </summary>
    private void calendar2_DisplayDateChanged(object sender, CalendarDateChangedEventArgs e)
    {
        if ( _calendar1 != null )
		    _calendar1.DisplayDateChanged -= calendar1_DisplayDateChanged;

        DisplayDate = _calendar2.DisplayDate.AddMonths(-1);

        if (_calendar1 != null)
            _calendar1.DisplayDateChanged += calendar1_DisplayDateChanged;
    }
    /// <summary>
    /// Ignored while SelectRange runs silently; otherwise forwarded with the calendar's own removed
    /// and added lists.
    /// </summary>
    private void calendar1_SelectedDatesChanged ( object sender, SelectionChangedEventArgs e )
    {
        if (_isSilentSelectionEnabled)
            return;

        RaiseSelectedDatesChangedEvent (e.RemovedItems, e.AddedItems);
    }
    private void calendar2_SelectedDatesChanged ( object sender, SelectionChangedEventArgs e )
    {
        if (_isSilentSelectionEnabled)
            return;

        RaiseSelectedDatesChangedEvent (e.RemovedItems, e.AddedItems);
    }
	#endregion Event Handlers

	#region Implementation
	/// <summary>
	/// Wraps the inner calendar's lists in new arguments tagged with SelectedDatesChangedEvent and
	/// raises them from this control, so they bubble from here.
	/// </summary>
	private void RaiseSelectedDatesChangedEvent ( IList removedItems, IList addedItems )
	{
		var newEventArgs = new SelectionChangedEventArgs (SelectedDatesChangedEvent, removedItems, addedItems);
		RaiseEvent (newEventArgs);
	}
	/// <summary>
	/// Puts the year above the four bits of the month, so comparing the integers orders by year and
	/// then month; months 1 to 12 fit in four bits. Example: any day of March 2024 gives 2024×16+3
	/// = 32387. The month converters compare these keys.
	/// </summary>
	internal static int YearAndMonth ( DateTime date )
    {
        return (((date.Year) << 4) | ((date.Month) & 15));
    }
    #endregion Implementation

	#region Fields
	private Calendar?					_calendar1;
	private Calendar?					_calendar2;
	/// <summary>
	/// True only while a SelectRange call with isSilent set is running.
	/// </summary>
	private bool						_isSilentSelectionEnabled;
	#endregion Fields
}
