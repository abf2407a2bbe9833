using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

// https://www.wpf-tutorial.com/misc/extension-methods-pt1-dependencyobject/

namespace vsmPanel.Lib.Controls.Wpf.Extensions
{
	/// <summary>
	/// https://www.wpf-tutorial.com/misc/extension-methods-pt1-dependencyobject/
	/// </summary>
	public static class DependencyObjectExtensions
	{
		/// <summary>
		/// Depth-first search: each child is tested, then its whole subtree, before the next
		/// sibling, so the first match in that order wins. A null name matches any element of type
		/// TChild.
		/// </summary>
		public static TChild? FindVisualChild<TChild>(this DependencyObject obj, string? name = null)
			where TChild : FrameworkElement
		{
			// Search immediate children
			int childCount = VisualTreeHelper.GetChildrenCount(obj);
			for (int i = 0; i < childCount; i++)
			{
				var child = VisualTreeHelper.GetChild(obj, i);
				if (child != null && child is TChild tChild && (tChild.Name == name || name == null))
					return tChild;

				var childOfChild = FindVisualChild<TChild>(child, name);
				if (childOfChild != null)
					return childOfChild;
			}

			return null;
		}

		/// <summary>
		/// Starts with obj itself, so an obj that is already a T is returned unchanged. Returns
		/// null once the walk passes the root.
		/// </summary>
		public static T? FindVisualParent<T>(this DependencyObject obj) where T : DependencyObject
		{
			while (obj != null)
			{
				if (obj is T typed)
					return typed;

				obj = VisualTreeHelper.GetParent(obj);
			}

			return null;
		}

		/// <summary>
		/// Lazy depth-first walk that yields every T below obj, excluding obj itself. A null obj
		/// yields nothing.
		/// </summary>
		public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject obj)
			where T : DependencyObject
		{
			if (obj != null)
			{
				IEnumerable<DependencyObject> children = obj.GetChildVisualObjects();
				foreach (DependencyObject child in children)
				{
					if (child != null && child is T)
						yield return (T)child;

					foreach (var childOfChild in child.FindVisualChildren<T>())
						yield return childOfChild;
				}
			}
		}

		public static IEnumerable<DependencyObject> GetChildVisualObjects(this DependencyObject parent)
		{
			if (parent == null)
				yield break;

			var count = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < count; i++)
			{
				yield return VisualTreeHelper.GetChild(parent, i);
			}
		}

		/// <summary>
		/// Enumerates all visual descendants of the parent
		/// in breadth-first order.
		/// </summary>
		/// <param name="parent">The root of the visual subtree to enumerate.  
		/// This will not be enumerated as it is a DependencyObject not a Visual.</param>
		/// <returns>
		/// An IEnumerable of all visual descendants of the parent 
		/// in breadth-first order.
		/// </returns>
		public static IEnumerable<T> EnumerateVisualDescendants<T>(this DependencyObject parent, string? name)
			where T : FrameworkElement
		{
			// A queue gives breadth-first order: every element at one depth is yielded before any
			// deeper one.
			var queue = new Queue<DependencyObject>();
			queue.Enqueue(parent);
			while (queue.Count > 0)
			{
				var current = queue.Dequeue();
				if (current is T typed && (typed.Name == name || name == null))
					yield return (T)current;

				var count = VisualTreeHelper.GetChildrenCount(current);
				for (int i = 0; i < count; i++)
				{
					queue.Enqueue(VisualTreeHelper.GetChild(current, i));
				}
			}
		}
	}
}
