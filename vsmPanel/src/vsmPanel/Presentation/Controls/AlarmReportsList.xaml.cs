using Lanrotor.Common.Validation;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using vsmPanel.Base;
using vsmPanel.Core;
using vsmPanel.Lib;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Extensions;
using vsmPanel.Data;
using vsmPanel.Data.AlarmBinding;
using vsmPanel.Presentation.State;
using vsmPanel.Presentation.XamlHelpers;
using vsmPanel.Properties;
using vsmPanel.Remote.Messages;

namespace vsmPanel.Presentation.Controls
{/// <summary>
	/// Interaction logic for AlarmReportsList.xaml
	/// </summary>
	public partial class AlarmReportsList : UserControl
	{
		public PanelContext PanelContext { get; set; }

		/// <summary>
		/// The <see cref="DependencyProperty"/> for the selected date.
		/// </summary>
		public static readonly DependencyProperty SelectedDateProperty = 
			DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(AlarmReportsList), 
				new FrameworkPropertyMetadata(null, 
				                              (obj, e) => { 
				                              	// Choosing a new date requests that day's reports
				                              	// from the remote side; clearing it to null requests
				                              	// nothing.
				                              	var @this = (AlarmReportsList)obj;
				                              	DateTime? dt = (DateTime?)e.NewValue;
				                              	if (dt != null) @this.EnquireDates(dt.Value.ToEnumerable());}));

		/// <summary>
		/// Initializes a new <see cref="AlarmReportsList"/> instance.
		/// </summary>
		public AlarmReportsList()
		{
			this.InitializeComponent();

			this._calendar = new System.Windows.Forms.MonthCalendar();
			this._calendar.DateSelected += calendar_DateSelected;
			this._calendar.MaxSelectionCount = 1;
			this.calendarHost.Child = this._calendar;

			// Polls every 5 seconds while "Export all" waits for requested reports to arrive; it
			// starts stopped.
			this._exportAllTimerTick = new DispatcherTimerTick(this, TimeSpan.FromSeconds(5.0), exportAllTimer_Tick, DispatcherPriority.Normal, false);

			this.Loaded += OnLoaded;
		}

		/// <summary>
		/// Gets or sets the selected date.
		/// </summary>
		public DateTime? SelectedDate
		{
			get
			{
				return (DateTime?)GetValue(SelectedDateProperty);
			}
			set
			{
				SetValue(SelectedDateProperty, value);
			}
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.RebuildReportingNodeList();
			
			var reports = Kernel.Instance.Reports;
			// Subscribes only after the initial rebuild, so the update handler starts from a
			// filled node list.
			this._reportsRefresh = new DelayedEntriesUpdate<ReportingEntry>(this, reports.History, ReportsHistory_EntriesUpdate);

			this.RefreshCalendar();
			this.RefreshListView();

			// Nastaví se aktuální datum.
			if (!this.SelectedDate.HasValue)
			{
				// Setting the date here also runs the change callback, which requests reports for
				// that day.
				this.SelectedDate = this._calendar.SelectionStart;
			}
		}

		void ReportsHistory_EntriesUpdate(object sender, EntriesUpdateEventArgs<ReportingEntry> e)
		{
			// Updates that arrive while the control is unloaded are ignored; OnLoaded rebuilds
			// everything from history.
			if (!this.IsLoaded) return;

			// ReportingList vyžaduje update.
			bool refreshReportingList = false;
			// Kalendář vyžaduje update.
			bool refreshCalendar = false;

			// Jsou nějaké záznamy odstraněny?
			if (e.RemovedEntries != null)
			{
				int removedNodes = 0;

				// The index moves on only when nothing is removed, so the node that shifts into
				// the freed slot is still checked.
				for (int nodeIndex = 0; nodeIndex < this._reportingNodes.Count; )
				{
					if (e.RemovedEntries.Contains(this._reportingNodes[nodeIndex].Report))
					{
						this._reportingNodes.RemoveAt(nodeIndex);
						removedNodes += 1;
					}
					else
					{
						++nodeIndex;
					}
				}

				// Jestliže je byla nějaké záznamy odstraněny, pak se musí update kalendáře i ReportingListu.
				if (removedNodes > 0)
				{
					refreshReportingList = true;
					refreshCalendar = true;
				}
			}

			// Došlo ke změně nějakého záznamu (některé vlastnosti).
			if (e.RefreshedEntries != null)
			{
				refreshReportingList = true;
			}

			// Jsou nějaké nové záznamy.
			if (e.NewEntries != null)
			{
				List<ReportingNode> alreadyExistingNodes = new List<ReportingNode>(e.NewEntries.Count);
				// Newest first. The whole list is sorted again after the append, so new nodes
				// interleave correctly with old ones.
				CallbackComparer<ReportingNode> comparerForNewItems = new CallbackComparer<ReportingNode>((x, y) => y.Begin.CompareTo(x.Begin)); // Časově opačně (od nejaktuálnější).
				foreach (ReportingEntry reportingEntry in e.NewEntries)
				{
					ReportingNode rn = new ReportingNode(reportingEntry);
					Alarm alarm = rn.Alarm;
					// Entries without an alarm are dropped, as in RebuildReportingNodeList.
					if (alarm != null)
					{
						rn.State = alarm.IdentifyState(reportingEntry);
						alreadyExistingNodes.Add(rn);
					}
				}

				// Přidáme poplachy do interního seznamu.
				this._reportingNodes.AddRange(alreadyExistingNodes);
				// Poplachy seřadíme tak, aby byly zobrazovány časově od nejaktuálnější.
				this._reportingNodes.Sort(comparerForNewItems);

				refreshCalendar = true;
				refreshReportingList = true;
			}

			// Update ostatních komponent.
			if (refreshCalendar)
			{
				this.RefreshCalendar();
			}
			if (refreshReportingList)
			{
				this.RefreshListView();
			}
		}

		/// <summary>
		/// Sestaví seznam s aktuálními nody, které se pak ukládají do pole.
		/// </summary>
		void RebuildReportingNodeList()
		{
			this._reportingNodes.Clear();
			foreach (var reportingEntry in Kernel.Instance.Reports.History)
			{
				ReportingNode node = new ReportingNode(reportingEntry);
				Alarm alarm = node.Alarm;
				if (alarm != null)
				{
					node.State = alarm.IdentifyState(reportingEntry);
					this._reportingNodes.Add(node);
				}
			}
		}

		/// <summary>
		/// Update obsahu <see cref="ListView"/> podle aktuálních dat.
		/// </summary>
		void RefreshListView()
		{
			// Filters on the calendar's own selection, not SelectedDate, so it works even before
			// the dependency property is set.
			var nodesForCurrentDate = from node in this._reportingNodes where (node.Begin.Date == this._calendar.SelectionStart.Date) select node;
			this.reportingList.ItemsSource = this.SortReportingNodes(nodesForCurrentDate).ToArray();
		}

		/// <summary>
		/// Update kalendáře.
		/// </summary>
		void RefreshCalendar()
		{
			var dates = this.GetPopulatedDates();
			// BoldedDates is assigned only when the set differs, which avoids needless calendar
			// repaints.
			if (Tools.ArrayCompareDeep(dates, this._calendar.BoldedDates) != 0)
			{
				this._calendar.BoldedDates = dates;
			}

			// With no date chosen yet, the calendar jumps to the first populated date, which is
			// the newest because the list is sorted newest first.
			if (this.SelectedDate == null && dates.Length > 0) 
			{
				this._calendar.SelectionStart = dates[0];
			}
		}

		/// <summary>
		/// Vrací strukturu se všemi datumy, pro které existují záznamy.
		/// </summary>
		/// <returns>Pole unikátních dat bez duplic.</returns>
		DateTime[] GetPopulatedDates()
		{
			// Duplicates are removed only across neighbouring nodes, so the result is distinct
			// only while _reportingNodes stays sorted by Begin. Example: days 5,5,4,5 give 5,4,5.
			var dates = new List<DateTime>();
			DateTime? lastAddedDate = null;
			foreach (var reportingNode in this._reportingNodes)
			{
				DateTime date = reportingNode.Begin.Date; 
				if (lastAddedDate == null || date != lastAddedDate.Value)
				{
					dates.Add(date);
					lastAddedDate = date;
				}
			}
			return dates.ToArray();
		}


		/// <summary>
		/// Vratí setřízenou kolekci podle aktuální hodnoty _currentSortColumn a _isCurrentSortDescending.
		/// </summary>
		/// <param name="nodes">Kolekce k setřídění.</param>
		/// <returns>Setřízená kolekce.</returns>
		IEnumerable<ReportingNode> SortReportingNodes(IEnumerable<ReportingNode> nodes)
		{
			// With no sort column the key is empty, not null, so the sort still runs. A header
			// whose Tag is not a string keeps the input order.
			string sortKey = this._currentSortColumn == null ? string.Empty : this._currentSortColumn.Tag as string;
			if (sortKey == null) return nodes;

			return ReportingNode.Sort(nodes, sortKey, this._isCurrentSortDescending);
		}
		/// <summary>
		/// Overload pro setřízení kolekce aktuálních dat.
		/// </summary>
		IEnumerable<ReportingNode> SortReportingNodes()
		{
			// Re-sorts the rows already shown without filtering again.
			return this.SortReportingNodes(this.reportingList.ItemsSource as IEnumerable<ReportingNode>);
		}

		/// <summary>
		/// Handleruje setřídění kolekce poplachů bez nutnosti opětovného načtení.
		/// </summary>
		void reportingListColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			// Sort the ListView based off of the column clicked.
			GridViewColumnHeader column = sender as GridViewColumnHeader;
			if (column != null)
			{
				// Check to see if a column is already being sorted upon,
				// and make sure that the ListView is not empty.
				if (this._currentSortColumn != null)
				{
					// A second click on the same header toggles the direction; a different header
					// clears the old arrow and restarts ascending.
					if (this._currentSortColumn == column) // If the current sorted column is the same column, then switch the sorting direction.
					{
						this._isCurrentSortDescending = !this._isCurrentSortDescending;
					}
					else // Else remove the style on the other column and reset the direction.
					{
						this._isCurrentSortDescending = false;
						this._currentSortColumn.ClearValue(ContentControl.ContentTemplateProperty);
					}
				}
				
				this._currentSortColumn = column;

				// Apply the style if it was not set earlier.
				this._currentSortColumn.ContentTemplate = FindResource(this._isCurrentSortDescending ? "sortedDescendingColumnHeader" : "sortedColumnHeader") as DataTemplate;

				this.reportingList.ItemsSource = this.SortReportingNodes().ToArray();
			}
		}

		/// <summary>
		/// Handleruje vybrání datumu v kalendáři.
		/// </summary>
		void calendar_DateSelected(object sender, System.Windows.Forms.DateRangeEventArgs e)
		{
			// The list refreshes from the calendar selection first; setting SelectedDate
			// afterwards only triggers the report request.
			this.RefreshListView();
			this.SelectedDate = e.Start.Date;
		}

		/// <summary>
		/// Handleruje export aktuálních dat do XML souboru.
		/// </summary>
		void exportCurrentButton_Click(object sender, RoutedEventArgs e)
		{
			var nodes = this.reportingList.ItemsSource as IEnumerable<ReportingNode>;
			if (nodes != null)
			{
				XElement root = ReportingNode.ExportXml(nodes);
				DateTimeToDateStringConverter converter = new DateTimeToDateStringConverter();
				string currentDateString = converter.Convert(Time.Instance.Now, null);

				string initialFile = $"AlarmsHistory {currentDateString}";

				using (Stream fileStream = this.PromptExportXmlFileName(initialFile))
				{
					if (fileStream == null) return;

					try
					{
						using (var sw = new StreamWriter(fileStream))
						{
							root.Save(sw);
						}
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message);
					}
				}
			}
		}

		void EnquireDates(IEnumerable<DateTime> dates)
		{
			var history = Kernel.Instance.Reports.History;
			// Iterate marks each date as enquired while the sequence is enumerated, so it is
			// enumerated once, into an array, before Any() and the dispatch read it.
			var messages = dates.Where(date => !history.IsDateEnquired(date)).Select(date => new EnquireReportsMessage(date)).Iterate(message => history.SetDateEnquired(message.Date)).Cast<Message>().ToArray();
			if (messages.Any()) this.PanelContext.RaiseDispatchRemoteMessage(this, messages);
		}


		/// <summary>
		/// Handleruje export všech dat do XML souboru.
		/// </summary>
		void exportAllButton_Click(object sender, RoutedEventArgs e)
		{
			// Schválně jestli není právě probíhající export.
			if (this._exportAllStream != null) return;

			// Je třeba vyvolat data pro datumy, které nejsou podchycené
			// a pak teprve zjistit kapacitu celkem.
			this._exportAllStream = this.PromptExportXmlFileName("AlarmsHistory");
			if (this._exportAllStream != null)
			{
				this.EnquireDates(this.GetPopulatedDates());

				this.calendarHost.Visibility = Visibility.Hidden;
				this.downloadingModalPanel.Visibility = Visibility.Visible;
				this._exportAllTimerTick.Start();
			}
			
		}

		void exportAllTimer_Tick(object sender, EventArgs e)
		{
			var reports = Kernel.Instance.Reports;
			// Exports only once no report has been read for 2000 ms; arrivals keep pushing the
			// export back by at least one 5-second tick.
			if (Time.TickCount > reports.LastReadReportTicks + 2000)
			{
				this._exportAllTimerTick.Stop();
				XElement root = ReportingNode.ExportXml(this._reportingNodes);

				try
				{
					// Disposing the writer closes the stream too. The finally block also covers a
					// failed write and always clears the busy state.
					using (var sw = new StreamWriter(this._exportAllStream))
					{
						root.Save(sw);
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
				finally
				{
					if (this._exportAllStream != null) 
					{
						this._exportAllStream.Close();
					}
					this._exportAllStream = null;
					this.calendarHost.Visibility = Visibility.Visible;
					this.downloadingModalPanel.Visibility = Visibility.Hidden;
				}
			}
		}

		Stream PromptExportXmlFileName(string initialFileName)
		{
			Contract.Argument(initialFileName.IsVisible(), "initialFileName");

			SaveFileDialog saveDialog = new SaveFileDialog
			{
				FileName = initialFileName,
				Filter = vsmPanel.Properties.Resources.ReportsExportFilter,
				AddExtension = true
			};

			// A failure opening the file is reported and returns null, just as a cancel does;
			// callers treat null as "do nothing".
			if (saveDialog.ShowDialog(this.GetParentWindow()) == true)
			{
				try
				{
					return saveDialog.OpenFile();
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
			return null;
		}

		/// <summary>
		/// Hide GridViewColumns, when the header is smaller than a predefined size.
		/// </summary>
		void GridViewColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Constrain the size to be smaller than 10px.
			// Any smaller and the column resizer disappears.
			if (e.NewSize.Width <= 8)
			{
				// Keeps at least 8 units so the column grip stays reachable. A collapsed column is
				// pinned at 8, never hidden.
				e.Handled = true; // prevent resize below limit graphically

				GridViewColumn column = ((GridViewColumnHeader)sender).Column;
				if (column != null)
				{
					column.Width = 8;
				}
			}
		}

		void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var scrollViewer = (ScrollViewer)sender;
			
			// Scrolls by the raw wheel delta in device-independent units (120 per notch) and marks
			// the event handled so the inner list does not scroll as well.
			scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
			
			e.Handled = true;
		}

		List<ReportingNode> _reportingNodes = new List<ReportingNode>();

		DelayedEntriesUpdate<ReportingEntry> _reportsRefresh;
		
		// Seřazení.
		GridViewColumnHeader _currentSortColumn;
		bool _isCurrentSortDescending;

		// Export all timer
		DispatcherTimerTick _exportAllTimerTick;
		Stream _exportAllStream;
		
		System.Windows.Forms.MonthCalendar _calendar;
	}
}
