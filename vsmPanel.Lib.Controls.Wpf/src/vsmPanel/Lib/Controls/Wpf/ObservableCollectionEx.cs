/*
 * An ObservableCollection with range inserts, sorting, binary search and sorted insertion.
 * Reflection reads Collection<T>'s private item list into _list, which the methods use for reads,
 * capacity and sorting. Single-item changes still go through Add, Insert and RemoveAt, so each one
 * raises its own notification. Sort changes the list directly and raises a single Reset instead.
 */
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System;
using System.Collections.Specialized;

namespace vsmPanel.Lib.Controls.Wpf
{
	public class ObservableCollectionEx<T> : ObservableCollection<T>
	{
		private List<T> _list;

		public ObservableCollectionEx()
		{
			ImportItemsField();
		}

		public ObservableCollectionEx(IEnumerable<T> collection) : base(collection)
		{
			ImportItemsField();
		}

		#region Methods

		public void AddRange(IEnumerable<T> collection)
		{
			// When the count is known, capacity grows once up front; items are still added one at
			// a time, each with its own notification.
			if (collection is IList<T> { Count: { } collectionCount })
			{
				int capacity = _list.Capacity;
				int finalCapacity = _list.Count + collectionCount;

				if (finalCapacity > capacity)
				{
					_list.Capacity = finalCapacity;
				}
			}

			foreach (var item in collection)
			{
				Add(item);
			}
		}

		public void Sort()
		{
			// Applies ObservableCollection's reentrancy check, then sorts in place and reports an
			// Item[] change and a Reset, since no per-item moves are raised.
			CheckReentrancy();
			_list.Sort();
			OnPropertyChanged("Item[]");
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public void Sort(IComparer<T> comparer)
		{
			CheckReentrancy();
			_list.Sort(comparer);
			OnPropertyChanged("Item[]");
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Results mean something only when the collection is sorted by the same ordering; a
		/// negative result is the complement of the insertion index.
		/// </summary>
		public int BinarySearch(int index, int count, T item, IComparer<T> comparer)
		{
			return _list.BinarySearch(index, count, item, comparer);
		}

		public int BinarySearch(T item, IComparer<T> comparer)
		{
			return _list.BinarySearch(item, comparer);
		}

		public int BinarySearch(T item)
		{
			return _list.BinarySearch(item);
		}

		public void InsertRange(int index, IEnumerable<T> collection)
		{
			if (collection is IList<T> { Count: { } collectionCount })
			{
				int capacity = _list.Capacity;
				int finalCapacity = _list.Count + collectionCount;

				if (finalCapacity > capacity)
				{
					_list.Capacity = finalCapacity;
				}
			}

			foreach (var item in collection)
			{
				Insert(index, item);
				// Advancing index keeps the source order; inserting a and b at 2 puts a at 2 and b
				// at 3.
				index++;
			}
		}

		public void SortedInsert(T item)
		{
			// Example: inserting 4 into 1, 3, 5 gives ~2, so it goes at index 2; an equal item
			// found at index i places the new item at i, before that match.
			int index = _list.BinarySearch(item);

			if (index < 0)
			{ Insert(~index, item); }
			else
			{
				Insert(index, item);
			}
		}

		public void SortedInsert(T item, IComparer<T> comparer)
		{
			int index = _list.BinarySearch(item, comparer);

			if (index < 0)
			{ Insert(~index, item); }
			else
			{
				Insert(index, item);
			}
		}

		public void RemoveAll(Func<T, bool> selector)
		{
			int i = 0;

			// i advances only when nothing was removed, because RemoveAt shifts the next item into
			// slot i.
			while (i < _list.Count)
			{
				if (selector(_list[i]))
				{
					RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}

		#endregion

		#region XAML
		private void ImportItemsField()
		{
			// _list refers to the same list the base class changes, so edits made through Add,
			// Insert and RemoveAt show up through it directly.
			FieldInfo fieldInfo = typeof(Collection<T>).GetField("items", BindingFlags.Instance | BindingFlags.NonPublic);
			_list = fieldInfo.GetValue(this) as List<T>;
		}

		private void OnPropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}
		#endregion

	}
}
