using System;
using System.Collections.Generic;

namespace RentaZa.DAQami.Views
{
    /// <summary>
    /// Hands out the Prism events the views and view models publish and subscribe to. There is one
    /// event object per event type for the whole application, whichever aggregator instance it is
    /// fetched through, so a publisher and its subscribers always meet. View models reach it
    /// through their <c>CompositeEventAggregator</c> property.
    /// </summary>
    public class CompositeEventAggregator
    {
        private static readonly CompositeEventAggregator _instance = new CompositeEventAggregator();
        private static readonly Dictionary<Type, object> _events = new Dictionary<Type, object>();

        public static CompositeEventAggregator Instance
        {
            get { return _instance; }
        }

        public TEvent GetEvent<TEvent>() where TEvent : new()
        {
            lock (_events)
            {
                object existing;
                if (!_events.TryGetValue(typeof(TEvent), out existing))
                {
                    existing = new TEvent();
                    _events.Add(typeof(TEvent), existing);
                }
                return (TEvent)existing;
            }
        }
    }
}
