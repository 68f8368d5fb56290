/*
 * Keeps a read-only, live view of the items of a source collection that pass a predicate,
 * optionally placed in order by a comparer. Replacing the source, the filter or the comparer runs
 * a full rebuild through UpdateFilter(). After that, weak collection-changed handlers on the
 * source pass single adds, removes and replacements to UpdateFilter(item) or Remove, which change
 * only that item. The view is owned here and exposed only through FilteredCollection, so callers
 * can watch it but cannot change it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using RentaZa.DAQami.Helpers.Extensions;
using RentaZa.DAQami.ViewModels;

namespace RentaZa.DAQami.Helpers.ObservableCollection
{
    /// <summary>
    /// TCollection must both enumerate its items and raise change notifications, because the source
    /// is read directly and also subscribed to.
    /// </summary>
    public class ObservableCollectionFilter<TItem, TCollection>
        : DAQamiViewModelBase
        where TCollection : IReadOnlyCollection<TItem>, INotifyCollectionChanged
    {
        private TCollection _originalCollection;
        /// <summary>
        /// The only mutable list behind the view; every membership change goes through it, so
        /// bindings on FilteredCollection see each step.
        /// </summary>
        private readonly ObservableCollection<TItem> _filteredCollection;
        private readonly ReadOnlyObservableCollection<TItem> _filteredCollectionAsReadOnly;
        /// <summary>
        /// Null means every item passes; see CheckFilter.
        /// </summary>
        private Func<TItem, Boolean> _filter;
        /// <summary>
        /// Null means items are appended in arrival order instead of being inserted by comparison.
        /// </summary>
        private Comparer<TItem> _sortingComparer;

        public ObservableCollectionFilter(Func<TItem, Boolean> filter = null)
        {
            _filteredCollection = new ObservableCollection<TItem>();
            // Wraps the same instance, so the read-only view reflects every later change without
            // being recreated.
            _filteredCollectionAsReadOnly = new ReadOnlyObservableCollection<TItem>(_filteredCollection);

            _filter = filter;
        }

        public ObservableCollectionFilter(TCollection originalCollection, Func<TItem, Boolean> filter = null)
            : this(filter)
        {
            _originalCollection = originalCollection;
            // The handler is attached first, and then UpdateFilter() fills the view from the
            // current contents of the source.
            AddHandlers(originalCollection);

            UpdateFilter();
        }

        public virtual TCollection OriginalCollection
        {
            get { return _originalCollection; }
            set
            {
                // Change is detected through Equals, so assigning the same source again does
                // nothing; setting null over an existing source still takes the branch, detaching
                // it and emptying the view through UpdateFilter.
                if ((_originalCollection == null && value != null) || (_originalCollection != null && !_originalCollection.Equals(value)))
                {
                    if (_originalCollection != null)
                        CollectionChangedEventManager.RemoveHandler(_originalCollection, OnOriginalCollectionChanged);

                    _originalCollection = value;

                    AddHandlers(value);

                    UpdateFilter();

                    OnPropertyChanged("OriginalCollection");
                }
            }
        }

        private void AddHandlers(TCollection originalCollection)
        {
            if (originalCollection != null)
                CollectionChangedEventManager.AddHandler(originalCollection, OnOriginalCollectionChanged);
        }

        /// <summary>
        /// Only the first entry of NewItems or OldItems is read for each event.
        /// </summary>
        protected virtual void OnOriginalCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    TItem addedItem = (TItem)e.NewItems[0];
                    // UpdateFilter(item) both tests the predicate and confirms the item is still
                    // in the source before inserting it.
                    UpdateFilter(addedItem);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    TItem removedItem = (TItem)e.OldItems[0];
                    _filteredCollection.Remove(removedItem);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    TItem addedItem2 = (TItem)e.NewItems[0];
                    TItem removedItem2 = (TItem)e.OldItems[0];
                    // Removing before adding keeps the view correct when the new and old items are
                    // equal.
                    _filteredCollection.Remove(removedItem2);
                    UpdateFilter(addedItem2);
                    break;
                // A reset empties the view; it is not refilled from the source in this handler.
                case NotifyCollectionChangedAction.Reset:
                    _filteredCollection.Clear();
                    break;
                case NotifyCollectionChangedAction.Move:
                default:
                    // Do Nothing
                    break;
            }
        }

        /// <summary>
        /// Returns true for every item when no filter is set.
        /// </summary>
        protected Boolean CheckFilter(TItem item)
        {
            if (Filter == null)
                return true;

            return Filter(item);
        }

        public Func<TItem, Boolean> Filter
        {
            get { return _filter; }
            set
            {
                // Delegates are compared by reference; assigning the same delegate again skips the
                // rebuild.
                if (_filter != value)
                {
                    _filter = value;
                    UpdateFilter();

                    OnPropertyChanged("Filter");
                }
            }
        }

        public Comparer<TItem> SortingComparer
        {
            get { return _sortingComparer; }
            set
            {
                if (_sortingComparer != value)
                {
                    _sortingComparer = value;
                    // A new comparer triggers a full UpdateFilter() pass that uses it.
                    UpdateFilter();

                    OnPropertyChanged("SortingComparer");
                }
            }
        }

        /// <summary>
        /// Brings one item into line: it is added only when it passes the filter and is still in
        /// the source, and otherwise it is removed from the view. For example, if an item stops
        /// passing the filter it is removed, and if it passes again it is re-inserted, at its
        /// sorted place when a comparer is set. OriginalCollection.Contains is called without a
        /// null check, so a source must be set.
        /// </summary>
        public void UpdateFilter(TItem item)
        {
            if (CheckFilter(item) && OriginalCollection.Contains(item))
            {
                // This check keeps the item from being inserted a second time.
                if (!_filteredCollection.Contains(item))
                {
                    Comparer<TItem> sortingComparer = SortingComparer;
                    if (sortingComparer != null)
                        _filteredCollection.AddSorted(item, sortingComparer);
                    else
                        _filteredCollection.Add(item);
                }
            }
            else
            {
                _filteredCollection.Remove(item);
            }
        }

        /// <summary>
        /// Rebuilds the view from the whole source by handing the passing items to UpdateToMatch,
        /// together with the comparer when one is set; with no source, the view is emptied.
        /// </summary>
        public void UpdateFilter()
        {
            TCollection originalCollection = OriginalCollection;
            if (originalCollection != null)
            {
                // This is a lazy query, so the filter runs only when UpdateToMatch enumerates it.
                IEnumerable<TItem> filteredItems = originalCollection.Where(item => CheckFilter(item));

                Comparer<TItem> sortingComparer = SortingComparer;
                if (sortingComparer != null)
                    _filteredCollection.UpdateToMatch(filteredItems, sortingComparer);
                else
                    _filteredCollection.UpdateToMatch(filteredItems);
            }
            else
            {
                _filteredCollection.Clear();
            }
        }

        public ReadOnlyObservableCollection<TItem> FilteredCollection
        {
            get { return _filteredCollectionAsReadOnly; }
        }
    }

    /// <summary>
    /// Shortcut over ObservableCollection&lt;TItem&gt; that starts with no source and no filter; a
    /// source is assigned later through OriginalCollection.
    /// </summary>
    public class ObservableCollectionFilter<TItem>
        : ObservableCollectionFilter<TItem, ObservableCollection<TItem>>
    {
        public ObservableCollectionFilter()
            : base(null)
        {
        }
    }
}
