using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Nemerle.Core;

namespace LogGrok.Infrastructure.Behaviors.ListMouseMultiSelectionBehaviorBackend
{
	public static class VisualTreeWalker
	{
		public static IEnumerable<DependencyObject> GetDirectDescendands(this DependencyObject obj)
		{
			if (obj == null) throw new ArgumentNullException("obj");
			// The child count is read on every pass, so children added during enumeration are
			// seen.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				yield return VisualTreeHelper.GetChild(obj, i);
			}
		}

		public static IEnumerable<T> GetVisualChildren<T>(this DependencyObject obj) where T : DependencyObject
		{
			if (obj == null) throw new ArgumentNullException("obj");
			foreach (var descendant in obj.GetDirectDescendands())
			{
				var d = descendant as T;
				// Matches are not searched further, so a T nested inside another T is never
				// returned.
				if (d != null) yield return d;// this descendant is of type T, no need to check subnodes
				else
				{
					foreach (var childOfDescendant in descendant.GetVisualChildren<T>())
						yield return childOfDescendant;
				}
			}
		}

		public static option<T> FindAncestor<T>(this DependencyObject sourceObject, DependencyObject lastCheckedParent)
			where T : DependencyObject
		{
			if (sourceObject == null) throw new ArgumentNullException("sourceObject");
			var current = sourceObject;
			// The source itself is tested first, so a source of type T is returned as its own
			// ancestor; lastCheckedParent is itself checked before the walk stops.
			while (current != null && !(current is T) && !current.Equals(lastCheckedParent))
			{
				var visual = current as Visual;
				if (visual != null)
				{
					current = VisualTreeHelper.GetParent(current);
				}
				else
				{
					// A non-visual element such as a content element has no visual parent, so the
					// walk climbs the logical tree to the nearest Visual and continues from that
					// Visual, which is checked like any other.
					var logicalVisual = current.FindLogicalAncestor<Visual>();
					current = logicalVisual.IsSome ? logicalVisual.Value : null;
				}
			}
			// The loop exits on null, a T, or lastCheckedParent; only the T case yields Some, so
			// reaching lastCheckedParent without it being a T gives None.
			return current is T ? (option<T>)new option<T>.Some((T)current) : option<T>.None._N_constant_object;
		}

		public static option<T> FindAncestor<T>(this DependencyObject sourceObject)
			where T : DependencyObject
		{
			if (sourceObject == null) throw new ArgumentNullException("sourceObject");
			return sourceObject.FindAncestor<T>(null);
		}

		/// <summary>
		/// FindAncestor's element, or null where there is none.
		/// </summary>
		public static T LocateAncestor<T>(this DependencyObject sourceObject)
			where T : DependencyObject
		{
			return sourceObject.FindAncestor<T>().WithDefault(null);
		}

		public static option<T> FindLogicalAncestor<T>(this DependencyObject sourceObject) where T : DependencyObject
		{
			if (sourceObject == null) throw new ArgumentNullException("sourceObject");
			var current = sourceObject;
			while (current != null && !(current is T))
			{
				current = LogicalTreeHelper.GetParent(current);
			}
			return current is T ? (option<T>)new option<T>.Some((T)current) : option<T>.None._N_constant_object;
		}
	}
}
