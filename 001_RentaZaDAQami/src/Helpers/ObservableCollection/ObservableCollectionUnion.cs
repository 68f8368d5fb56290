/*
 * Merges several observable collections into one read-only collection that holds each distinct
 * item once, optionally sorted by a comparer. AddCollection registers a source, subscribes a weak
 * change handler to it and copies in its items. Later change events from registered sources add
 * items, and they drop an item only when no registered source still contains it. Changing the
 * comparer, or a reset event from any source, rebuilds the combined list from all registered
 * sources in the order they were registered.
 */
using RentaZa.DAQami.Helpers.Extensions;
using RentaZa.DAQami.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace RentaZa.DAQami.Helpers.ObservableCollection
{
    /// <summary>
    /// TCollection must raise change notifications and support Contains, which decides whether an
    /// item is still present in some source.
    /// </summary>
    public class ObservableCollectionUnion<TItem, TCollection> : DAQamiViewModelBase
        where TCollection : INotifyCollectionChanged, ICollection<TItem>
    {
        #region private fields

        private readonly ReadOnlyObservableCollection<TItem> _combinedCollectionAsReadOnly;
        private readonly ObservableCollection<TItem> _combinedCollection;
        /// <summary>
        /// Registered sources in the order they were added; a rebuild walks them in this order.
        /// </summary>
        private readonly IList<TCollection> _collections;

        private Comparer<TItem> _sortingComparer;

        #endregion //private fields

        #region constructor

        public ObservableCollectionUnion()
        {
            _collections = new List<TCollection>();
            _combinedCollection = new ObservableCollection<TItem>();
            _combinedCollectionAsReadOnly = new ReadOnlyObservableCollection<TItem>(_combinedCollection);
        }

        #endregion //constructor

        #region public properties

        public Comparer<TItem> SortingComparer
        {
            get { return _sortingComparer; }
            set
            {
                if (_sortingComparer != value)
                {
                    _sortingComparer = value;

                    ResetCombinedCollection();

                    OnPropertyChanged("SortingComparer");
                }
            }
        }

        #endregion //public properties

        #region	private functions

        /// <summary>
        /// Events from senders that are not in _collections are ignored.
        /// </summary>
        private void OnCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_collections.Contains((TCollection)sender))
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        TItem newItem1 = (TItem)e.NewItems[0];
                        AddItemToCombinedCollection(newItem1);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        TItem oldItem1 = (TItem)e.OldItems[0];
                        // An item shared by several sources stays while any of them still holds
                        // it. For example, with A = {x} and B = {x}, removing x from A leaves x in
                        // the combined list because B still contains it.
                        if (!_collections.Any(c => c.Contains(oldItem1)))
                            _combinedCollection.Remove(oldItem1);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        TItem newItem2 = (TItem)e.NewItems[0];
                        TItem oldItem2 = (TItem)e.OldItems[0];
                        // The new item is added before the old one is checked, so when the two are
                        // equal the item stays in the combined list, because the source still
                        // contains an equal item.
                        AddItemToCombinedCollection(newItem2);
                        if (!_collections.Any(c => c.Contains(oldItem2)))
                            _combinedCollection.Remove(oldItem2);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // A reset in any one source rebuilds the whole combined list from every
                        // registered source.
                        ResetCombinedCollection();
                        break;
                    case NotifyCollectionChangedAction.Move:
                    default:
                        // Do Nothing
                        break;
                }
            }
        }

        /// <summary>
        /// The Contains check keeps each item at most once; with a comparer the item is inserted in
        /// order through AddSorted, and otherwise it is appended.
        /// </summary>
        private void AddItemToCombinedCollection(TItem item)
        {
            if (!_combinedCollection.Contains(item))
            {
                Comparer<TItem> sortingComparer = SortingComparer;
                if (sortingComparer != null)
                    _combinedCollection.AddSorted(item, sortingComparer);
                else
                    _combinedCollection.Add(item);
            }
        }

        /// <summary>
        /// Clears the list and re-adds every item of every source; duplicates across sources
        /// collapse through AddItemToCombinedCollection.
        /// </summary>
        private void ResetCombinedCollection()
        {
            _combinedCollection.Clear();

            foreach (TCollection collection in _collections)
            {
                foreach (TItem itemToAdd in collection)
                {
                    AddItemToCombinedCollection(itemToAdd);
                }
            }
        }

        #endregion //private functions

        #region public functions

        /// <summary>
        /// Forgets all sources and empties the combined list; the weak handlers are not detached
        /// here, but their events are then dropped by the _collections check in
        /// OnCollectionChanged.
        /// </summary>
        public void Reset()
        {
            _collections.Clear();
            _combinedCollection.Clear();
        }

        /// <summary>
        /// Adding the same collection twice has no effect.
        /// </summary>
        public void AddCollection(TCollection collection)
        {
            if (!_collections.Contains(collection))
            {
                _collections.Add(collection);
                CollectionChangedEventManager.AddHandler(collection, OnCollectionChanged);

                foreach (TItem item in collection)
                    AddItemToCombinedCollection(item);
            }
        }

        /// <summary>
        /// Returns false, and changes nothing, for a collection that is not registered.
        /// </summary>
        public Boolean RemoveCollection(TCollection collection)
        {
            Boolean removed = _collections.Remove(collection);

            if (removed)
            {
                CollectionChangedEventManager.RemoveHandler(collection, OnCollectionChanged);
                // The test runs after the collection has been unregistered, so only items that
                // another source still holds survive.
                foreach (TItem item in collection)
                    if (!_collections.Any(c => c.Contains(item)))
                        _combinedCollection.Remove(item);
            }

            return removed;
        }

        #endregion //public functions

        #region public properties

        public ReadOnlyObservableCollection<TItem> CombinedCollection
        {
            get { return _combinedCollectionAsReadOnly; }
        }

        #endregion //public properties
    }
}
