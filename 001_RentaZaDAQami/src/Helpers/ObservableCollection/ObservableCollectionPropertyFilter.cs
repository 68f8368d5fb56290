/*
 * Extends the filter so the view also reacts when one named property of an item changes, not only
 * when the source collection changes. Weak PropertyChanged handlers for that property are attached
 * to the items already in the source and to items as they are added or swapped in. Each
 * notification re-runs UpdateFilter for the item that raised it. Collection events are handled by
 * the base class first, and then used here to add or drop the per-item subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace RentaZa.DAQami.Helpers.ObservableCollection
{
    /// <summary>
    /// TItem must raise PropertyChanged, and TCollection must be a Collection&lt;TItem&gt; so its
    /// items can be enumerated for subscription.
    /// </summary>
    public class ObservableCollectionPropertyFilter<TItem, TCollection>
        : ObservableCollectionFilter<TItem, TCollection>
        where TItem : INotifyPropertyChanged
        where TCollection : Collection<TItem>, INotifyCollectionChanged
    {
        /// <summary>
        /// Only notifications for this property name reach OnItemPropertyChanged.
        /// </summary>
        private String _propertyName;

        public ObservableCollectionPropertyFilter(String propertyName, Func<TItem, Boolean> filter = null)
            : base(filter)
        {
            _propertyName = propertyName;
        }

        public ObservableCollectionPropertyFilter(TCollection originalCollection, String propertyName, Func<TItem, Boolean> filter = null)
            : base(originalCollection, filter)
        {
            _propertyName = propertyName;
            // The base constructor runs before _propertyName is set, and the AddHandlers it calls
            // is its own private one, so item subscriptions are made here once the name is known.
            AddHandlers(originalCollection);
        }

        public override TCollection OriginalCollection
        {
            get { return base.OriginalCollection; }
            set
            {
                // Compared by reference; only a different source triggers the base swap and
                // subscribes to its items.
                if (base.OriginalCollection != value)
                {
                    base.OriginalCollection = value;
                    // Runs after the base setter has replaced and refiltered the source, so the
                    // new source's items get property handlers.
                    AddHandlers(value);
                }
            }
        }

        private void AddHandlers(TCollection originalCollection)
        {
            if (originalCollection != null)
                foreach (TItem item in originalCollection)
                {
                    PropertyChangedEventManager.AddHandler(item, OnItemPropertyChanged, _propertyName);
                }
        }

        /// <summary>
        /// The base call updates the view first; the switch then keeps item subscriptions in step
        /// with the source.
        /// </summary>
        protected override void OnOriginalCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            base.OnOriginalCollectionChanged(sender, e);
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        TItem item = (TItem)e.NewItems[0];
                        PropertyChangedEventManager.AddHandler(item, OnItemPropertyChanged, _propertyName);
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        TItem item = (TItem)e.OldItems[0];
                        PropertyChangedEventManager.RemoveHandler(item, OnItemPropertyChanged, _propertyName);
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        TItem newItem = (TItem)e.NewItems[0];
                        TItem oldItem = (TItem)e.OldItems[0];
                        // The new item is subscribed before the old one is removed.
                        PropertyChangedEventManager.AddHandler(newItem, OnItemPropertyChanged, _propertyName);
                        PropertyChangedEventManager.RemoveHandler(oldItem, OnItemPropertyChanged, _propertyName);
                        break;
                    }
                // No item handlers are added or removed on a reset or a move.
                case NotifyCollectionChangedAction.Reset:
                case NotifyCollectionChangedAction.Move:
                default:
                    // Do Nothing
                    break;
            }
        }

        /// <summary>
        /// Sender is the item whose watched property changed; UpdateFilter(item) adds it to the
        /// view or removes it, to match the filter as it stands now.
        /// </summary>
        private void OnItemPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            UpdateFilter((TItem)sender);
        }
    }

    /// <summary>
    /// Shortcut for sources of type ObservableCollection&lt;TItem&gt;.
    /// </summary>
    public class ObservableCollectionPropertyFilter<TItem>
        : ObservableCollectionPropertyFilter<TItem, ObservableCollection<TItem>>
        where TItem : INotifyPropertyChanged
    {
        public ObservableCollectionPropertyFilter(String propertyName, Func<TItem, Boolean> filter = null)
            : base(propertyName, filter)
        {
        }

        public ObservableCollectionPropertyFilter(ObservableCollection<TItem> originalCollection, String propertyName, Func<TItem, Boolean> filter = null)
            : base(originalCollection, propertyName, filter)
        {
        }
    }
}
