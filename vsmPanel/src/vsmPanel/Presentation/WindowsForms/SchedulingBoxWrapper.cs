/*
 * Hosts a SchedulingBox grid inside a WPF element and keeps it in step with a set of dependency
 * properties. Each property's change callback copies the new value into the existing child.
 * EnsureChildExists builds a fresh grid from the current values whenever none exists or the old
 * one was disposed. Loading the wrapper calls the grid's Load, and a timer created in the
 * constructor forwards each tick to the grid's TimerTick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using vsmPanel.Data;

namespace vsmPanel.Presentation.WindowsForms;

public class SchedulingBoxWrapper : EmbeddedControlWrapper
{
	public SchedulingBoxWrapper()
	{
		// The wrapper and its tick handler are passed to the timer, so each tick reaches the grid
		// through timer_Tick.
		this._timer = new PrecisionTimerTick(this, timer_Tick);
	}

	public static readonly DependencyProperty ChannelRsnsProperty =
		DependencyProperty.Register(nameof(ChannelRsns), typeof(IEnumerable<ulong>), typeof(SchedulingBoxWrapper),
			new FrameworkPropertyMetadata(null, ChannelRsnsPropertyChanged));

	public IEnumerable<ulong> ChannelRsns
	{
		get => (IEnumerable<ulong>)GetValue(ChannelRsnsProperty);
		set => SetValue(ChannelRsnsProperty, value);
	}

	/// <summary>
	/// The sequence is copied into an array when it changes, so later edits to the source
	/// collection reach the grid only if the property is set again.
	/// </summary>
	private static void ChannelRsnsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
	{
		var instance = (SchedulingBoxWrapper)obj;
		// A null value is ignored, so the grid keeps its previous channel array.
		if (e.NewValue != null)
			instance.ChildSchedulingBox.ChannelRsns = ((IEnumerable<ulong>)e.NewValue).ToArray();
	}

	#region IsViewOnly

	public static readonly DependencyProperty IsViewOnlyProperty =
		DependencyProperty.Register(nameof(IsViewOnly), typeof(bool), typeof(SchedulingBoxWrapper),
			new FrameworkPropertyMetadata(false, IsViewOnlyPropertyChanged));

	public bool IsViewOnly
	{
		get => (bool)GetValue(IsViewOnlyProperty);
		set => SetValue(IsViewOnlyProperty, value);
	}

	private static void IsViewOnlyPropertyChanged(DependencyObject obj,
		DependencyPropertyChangedEventArgs e)
	{
		var instance = (SchedulingBoxWrapper)obj;
		// The value is forwarded unchanged; the wrapper does no check of its own against
		// IsReadOnly.
		instance.ChildSchedulingBox.IsViewOnly = (bool)e.NewValue;
	}

	#endregion

	#region IsReadOnly

	public static readonly DependencyProperty IsReadOnlyProperty =
		DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(SchedulingBoxWrapper),
			new FrameworkPropertyMetadata(false, IsReadOnlyPropertyChanged));

	public bool IsReadOnly
	{
		get => (bool)GetValue(IsReadOnlyProperty);
		set => SetValue(IsReadOnlyProperty, value);
	}

	private static void IsReadOnlyPropertyChanged(DependencyObject obj,
		DependencyPropertyChangedEventArgs e)
	{
		var instance = (SchedulingBoxWrapper)obj;
		instance.ChildSchedulingBox.IsReadOnly = (bool)e.NewValue;
	}

	#endregion

	#region RowCount

	public static readonly DependencyProperty RowCountProperty =
		DependencyProperty.Register(nameof(RowCount), typeof(int), typeof(SchedulingBoxWrapper),
			new FrameworkPropertyMetadata(0, RowCountPropertyChanged));

	public int RowCount
	{
		get => (int)GetValue(RowCountProperty);
		set => SetValue(RowCountProperty, value);
	}

	/// <summary>
	/// The callback runs after the new value is stored, so both getters read current values. For
	/// example, with RowOffset at 10 and RowCount changing from 5 to 8, the call is SetRowRange(10,
	/// 8).
	/// </summary>
	private static void RowCountPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
	{
		var instance = (SchedulingBoxWrapper)obj;
		instance.ChildSchedulingBox.SetRowRange(instance.RowOffset, instance.RowCount);
	}

	#endregion

	#region RowOffset

	public static readonly DependencyProperty RowOffsetProperty =
		DependencyProperty.Register(nameof(RowOffset), typeof(int), typeof(SchedulingBoxWrapper),
			new FrameworkPropertyMetadata(0, RowOffsetPropertyChanged));

	public int RowOffset
	{
		get => (int)GetValue(RowOffsetProperty);
		set => SetValue(RowOffsetProperty, value);
	}

	/// <summary>
	/// This mirrors RowCountPropertyChanged: changing either property resends the whole offset and
	/// count pair.
	/// </summary>
	private static void RowOffsetPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
	{
		var instance = (SchedulingBoxWrapper)obj;
		instance.ChildSchedulingBox.SetRowRange(instance.RowOffset, instance.RowCount);
	}

	#endregion

	#region IsHeaderVisible

	public static readonly DependencyProperty IsHeaderVisibleProperty =
		DependencyProperty.Register(nameof(IsHeaderVisible), typeof(bool), typeof(SchedulingBoxWrapper),
			new FrameworkPropertyMetadata(true, IsHeaderVisiblePropertyChanged));

	public bool IsHeaderVisible
	{
		get => (bool)GetValue(IsHeaderVisibleProperty);
		set => SetValue(IsHeaderVisibleProperty, value);
	}

	private static void IsHeaderVisiblePropertyChanged(DependencyObject obj,
		DependencyPropertyChangedEventArgs e)
	{
		var instance = (SchedulingBoxWrapper)obj;
		instance.ChildSchedulingBox.IsHeaderVisible = (bool)e.NewValue;
	}

	#endregion

	#region RowHeight

	/// <summary>
	/// RowHeight defaults to 87 and is forwarded to the grid's RowHeight_Large setting.
	/// </summary>
	public static readonly DependencyProperty RowHeightProperty =
		DependencyProperty.Register(nameof(RowHeight), typeof(int), typeof(SchedulingBoxWrapper),
			new FrameworkPropertyMetadata(87, RowHeightPropertyChanged));

	public int RowHeight
	{
		get => (int)GetValue(RowHeightProperty);
		set => SetValue(RowHeightProperty, value);
	}

	private static void RowHeightPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
	{
		var instance = (SchedulingBoxWrapper)obj;
		instance.ChildSchedulingBox.RowHeight_Large = (int)e.NewValue;
	}

	#endregion

	#region Annotations

	public static readonly DependencyProperty AnnotationsProperty =
		DependencyProperty.Register(nameof(Annotations), typeof(IEnumerable<Annotation>),
			typeof(SchedulingBoxWrapper), new FrameworkPropertyMetadata(null, AnnotationsPropertyPropertyChanged));

	public IEnumerable<Annotation> Annotations
	{
		get => (IEnumerable<Annotation>)GetValue(AnnotationsProperty);
		set => SetValue(AnnotationsProperty, value);
	}

	private static void AnnotationsPropertyPropertyChanged(DependencyObject obj,
		DependencyPropertyChangedEventArgs e)
	{
	}

	#endregion

	protected override void EnsureChildExists()
	{
		// Rebuilds the grid when none exists yet or the previous one was disposed, seeding it from
		// the current property values.
		if (Child is not SchedulingBox schedulingBox || schedulingBox.IsDisposed)
		{
			// A null ChannelRsns becomes an empty array, so the new grid never receives a null
			// channel list.
			var channelRsns = ChannelRsns ?? Enumerable.Empty<ulong>();

			schedulingBox = new SchedulingBox(this)
			{
				ChannelRsns = channelRsns.ToArray(),
				IsViewOnly = IsViewOnly,
				IsReadOnly = IsReadOnly,
				IsHeaderVisible = IsHeaderVisible,
				RowHeight_Large = RowHeight
			};
			// The row range is set after the initializer because SetRowRange is a method rather
			// than a property. It uses the same offset and count pair that the RowCount and
			// RowOffset callbacks send.
			schedulingBox.SetRowRange(RowOffset, RowCount);
			// The grid becomes Child only after it is fully configured.
			Child = schedulingBox;
		}
	}

	/// <summary>
	/// The property change callbacks, OnLoaded and timer_Tick all reach the grid through this cast.
	/// It throws InvalidCastException if Child holds a control of another type.
	/// </summary>
	private SchedulingBox ChildSchedulingBox => (SchedulingBox)Child;

	protected override void OnLoaded(object? sender, RoutedEventArgs e)
	{
		base.OnLoaded(sender, e);
		// The base handling runs first, and then the grid's own Load.
		ChildSchedulingBox.Load();
	}

	#region Timer

	private PrecisionTimerTick _timer;

	/// <summary>
	/// This is a direct pass-through, so whatever the grid does per tick is decided in TimerTick.
	/// </summary>
	private void timer_Tick(object? sender, EventArgs e)
	{
		ChildSchedulingBox.TimerTick();
	}

	#endregion
}
