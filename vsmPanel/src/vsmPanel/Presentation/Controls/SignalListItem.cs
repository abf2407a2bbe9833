/*
 * Holds one row of a signal list: a primary signal, an optional connected signal, and selection,
 * lock and filter state that raise change notifications for binding. The toolkit attributes
 * generate the Connected property, which also notifies IsConnected and ConnectedName, while the
 * Primary setter notifies PrimaryLabel by hand. AssignFrom copies another item's state into this
 * one through the notifying setters.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Data;

namespace vsmPanel.Presentation.Controls
{
	public partial class SignalListItem : ObservableObject
	{
		[NotifyPropertyChangedFor(nameof(IsConnected))]
		[NotifyPropertyChangedFor(nameof(ConnectedName))]
		[ObservableProperty]
		private Signal _connected;

		[ObservableProperty]
		private SignalListItemSelectionKind _selectionKind;

		[ObservableProperty]
		private bool _locked;

		[ObservableProperty]
		private bool _filterMatched;

		private bool _isPrimaryTarget;
		private Signal _primary;

		/// <summary>
		/// Writes backing fields directly, so construction raises no notifications; Locked starts
		/// from the primary's IsLockedTarget and FilterMatched starts true.
		/// </summary>
		public SignalListItem( Signal primary, bool isPrimaryTarget, Signal connected )
		{
			_primary = primary;
			_isPrimaryTarget = isPrimaryTarget;
			_connected = connected;
			_locked = primary.IsLockedTarget;
			_filterMatched = true;
		}

		public bool IsPrimaryTarget
		{
			get => _isPrimaryTarget;
			private set => SetProperty( ref _isPrimaryTarget, value );
		}

		public Signal Primary
		{
			get => _primary;

			private set
			{
				SetProperty( ref _primary, value );
				// Raised even when SetProperty found the value unchanged.
				OnPropertyChanged( nameof( PrimaryLabel ) );
			}
		}

		public string ConnectedName => Connected is null ? string.Empty : Connected.GetLabel( LabelKind.Formal );

		public string PrimaryLabel
		{
			get
			{
				var label = Primary.GetLabel( LabelKind.Formal );
				// Falls back to the raw Name when the formal label is null or empty.
				return string.IsNullOrEmpty( label ) ? Primary.Name : label;
			}
		}

		public bool IsConnected => Connected is not null;

		/// <summary>
		/// Makes bindings re-read both labels without changing any field.
		/// </summary>
		internal void UpdatePrimaryLabel()
		{
			OnPropertyChanged( nameof( PrimaryLabel ) );
			OnPropertyChanged( nameof( ConnectedName ) );
		}

		internal virtual void AssignFrom( SignalListItem other )
		{
			Connected = other.Connected;
			FilterMatched = other.FilterMatched;
			IsPrimaryTarget = other.IsPrimaryTarget;
			Locked = other.Locked;
			Primary = other.Primary;
			SelectionKind = other.SelectionKind;
		}
	}
}
