using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RentaZa.DAQami.Helpers.Extensions
{
	/// <summary>
	/// Changes a bound collection item by item, so that observers see single adds, moves and
	/// removes rather than a reset.
	/// </summary>
	public static class ObservableCollectionExtensions
	{
		/// <summary>
		/// Inserts the item at its sorted position; the collection must already be sorted by the
		/// comparer. An equal item goes after the ones already there.
		/// </summary>
		public static void AddSorted<T>(this ObservableCollection<T> collection, T item, IComparer<T> comparer)
		{
			int low = 0;
			int high = collection.Count;
			while (low < high)
			{
				int middle = (low + high) / 2;
				if (comparer.Compare(collection[middle], item) <= 0)
					low = middle + 1;
				else
					high = middle;
			}
			collection.Insert(low, item);
		}

		public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
		{
			foreach (T item in items)
				collection.Add(item);
		}

		/// <summary>
		/// Makes the collection hold exactly the given items, in their order, or sorted by the
		/// comparer when one is given. Items already in place are left alone.
		/// </summary>
		public static void UpdateToMatch<T>(this ObservableCollection<T> collection, IEnumerable<T> items, IComparer<T> comparer = null)
		{
			List<T> target = (comparer == null) ? items.ToList() : items.OrderBy(item => item, comparer).ToList();
			var targetSet = new HashSet<T>(target);

			for (int i = collection.Count - 1; i >= 0; i--)
			{
				if (!targetSet.Contains(collection[i]))
					collection.RemoveAt(i);
			}

			EqualityComparer<T> equality = EqualityComparer<T>.Default;
			for (int i = 0; i < target.Count; i++)
			{
				T item = target[i];
				if (i < collection.Count && equality.Equals(collection[i], item))
					continue;

				int index = collection.IndexOf(item);
				if (index >= 0)
					collection.Move(index, i);
				else
					collection.Insert(i, item);
			}
		}
	}
}
