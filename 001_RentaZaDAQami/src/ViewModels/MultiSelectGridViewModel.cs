using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace RentaZa.DAQami.ViewModels
{
    /// <summary>
    /// Class to help handle multi-select events in a Grid. 
    /// This class will watch the given properties in the view model and enable multi-select functionality
    /// to set those property values for all select items.
    /// </summary>
    public class MultiSelectGridViewModel : ViewModel
    {
        /// <summary>
        /// Items are kept in selection order; the same item added twice is held twice and gets each
        /// copied value set twice.
        /// </summary>
        private List<INotifyPropertyChanged> _selectedItems;
        private IDictionary<string, WatchedProperty> _watchedProperties = new Dictionary<string, WatchedProperty>();

        public MultiSelectGridViewModel() : this(null)
        { 
        }

        /// <summary>
        /// Items passed here are subscribed only for properties already watched, which is none at
        /// this point; AddColumnProperty subscribes them later.
        /// </summary>
        public MultiSelectGridViewModel(IList<INotifyPropertyChanged> initialSelectedItems)
        {
            _selectedItems = new List<INotifyPropertyChanged>();
            if (initialSelectedItems != null)
            {
                _selectedItems.AddRange(initialSelectedItems);

                foreach (INotifyPropertyChanged item in initialSelectedItems)
                {
                    // setup what should happen when any property changes on a selected item
                    SubscribeEvents(item);
                }
            }
        }

        public IList<INotifyPropertyChanged> SelectedItems
        {
            get { return _selectedItems; }
        }

        public void AddColumnProperty<T>(string propertyName) where T : INotifyPropertyChanged
        {
            AddColumnProperty<T>(propertyName, null);
        }

        /// <summary>
        /// Add the property name to the watch list so that this class can handle events.
        /// </summary>
        /// <param name="propertyName">The object property to listen to.</param>
        /// <param name="canSetValue">A function that returns true if the value can be set on this property.</param>
        public void AddColumnProperty<T>(string propertyName, Func<object, object, bool> canSetValue) where T : INotifyPropertyChanged
        {
            // Throws if propertyName is already watched, and throws from WatchedProperty if type T
            // has no such public property.
            _watchedProperties.Add(propertyName, new WatchedProperty(propertyName, typeof(T), canSetValue));

            foreach (INotifyPropertyChanged item in _selectedItems)
            {
                // watches each selected item for the changed property
                PropertyChangedEventManager.AddHandler(item, OnItemPropertyChanged, propertyName);
            }
        }


        /// <summary>
        /// Copies the edited value from the sender to every selected item, including the sender
        /// itself, which sets it again with the same value.
        /// </summary>
        public void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            WatchedProperty watchedProperty;
            if (_watchedProperties.TryGetValue(e.PropertyName, out watchedProperty))
            {
                object newValue = watchedProperty.GetValue(sender);
                foreach (INotifyPropertyChanged item in _selectedItems)
                {
                    // Each SetValue raises PropertyChanged on the other items, which re-enters
                    // this handler with the same value; this ends only because setters that skip
                    // unchanged values raise no further event.
                    watchedProperty.SetValue(item, newValue);
                }
            }
        }

        /// <summary>
        /// Updates _selectedItems and the event subscriptions, so copying targets the current
        /// selection.
        /// </summary>
        public void SelectedItemsChanged(IEnumerable<INotifyPropertyChanged> addedItems, IEnumerable<INotifyPropertyChanged> removedItems)
        {
            if (addedItems != null)
            {
                foreach (INotifyPropertyChanged addedItem in addedItems)
                {
                    _selectedItems.Add(addedItem);
                    SubscribeEvents(addedItem);
                }
            }
            if (removedItems != null)
            {
                foreach (INotifyPropertyChanged removedItem in removedItems)
                {
                    _selectedItems.Remove(removedItem);
                    UnsubscribeEvents(removedItem);
                }
            }
        }

        /// <summary>
        /// Unsubscribes the item's events so that watched events can't get back into this class.
        /// </summary>
        /// <param name="item"></param>
        private void UnsubscribeEvents(INotifyPropertyChanged item)
        {
            foreach (KeyValuePair<string, WatchedProperty> kvp in _watchedProperties)
            {
                PropertyChangedEventManager.RemoveHandler(item, OnItemPropertyChanged, kvp.Key);
            }
        }

        /// <summary>
        /// Subscribes to all the the events for any watched properties
        /// </summary>
        /// <param name="item"></param>
        private void SubscribeEvents(INotifyPropertyChanged item)
        {
            foreach (KeyValuePair<string, WatchedProperty> kvp in _watchedProperties)
            {
                PropertyChangedEventManager.AddHandler(item, OnItemPropertyChanged, kvp.Key);
            }
        }

        /// <summary>
        /// Helper class that caches the property name and property reflection and has functions
        /// to Get/Set the property value for the given object.
        /// </summary>
        private class WatchedProperty
        {
            private PropertyInfo _property;
            private Func<object, object, bool> _canSetValue;

            public WatchedProperty(string propertyName, Type objectType): this(propertyName, objectType, null)
            {
            }

            public WatchedProperty(string propertyName, Type objectType, Func<object, object, bool> canSetValue)
            {
                // Resolved once from the declared type T; every later get and set goes through
                // this PropertyInfo, so items must be of T or a subtype.
                _property = objectType.GetProperty(propertyName);
                if (_property == null)
                {
                    throw new InvalidOperationException("Property " + propertyName + " not found for type " + objectType.FullName);
                }
                _canSetValue = canSetValue;
            }

            public void SetValue(object obj, object value)
            {
                if (CanSetValue(obj, value))
                {
                    _property.SetValue(obj, value);
                }
            }

            public object GetValue(object obj)
            {
                return _property.GetValue(obj);
            }

            /// <summary>
            /// A null predicate means every value may be copied to every item.
            /// </summary>
            public bool CanSetValue(object obj, object value)
            {
                if (_canSetValue == null)
                {
                    return true;
                }
                return _canSetValue(obj, value);
            }
        }
    }
}
