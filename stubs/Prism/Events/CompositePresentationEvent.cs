// Stand-in for Prism 4's Microsoft.Practices.Prism.Events.CompositePresentationEvent<TPayload>
// (only the members this program calls): an event that code publishes and other code subscribes
// to without either knowing the other.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

namespace Microsoft.Practices.Prism.Events
{
    public class CompositePresentationEvent<TPayload>
    {
        private readonly object _lock = new object();
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>
        /// Calls <paramref name="action"/> on the publishing thread for every later Publish. The
        /// subscriber is held weakly: the subscription does not keep it alive (so the action should
        /// be a method of the subscriber, not a lambda over captured variables).
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            Subscribe(action, ThreadOption.PublisherThread);
        }

        /// <summary>
        /// As <see cref="Subscribe(Action{TPayload})"/>; with <see cref="ThreadOption.UIThread"/>
        /// the call is queued to the dispatcher of the subscribing thread (or, when that thread has
        /// none, to its synchronization context).
        /// </summary>
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            Subscription subscription = new Subscription(action);
            if (threadOption == ThreadOption.UIThread)
            {
                subscription.Dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
                if (subscription.Dispatcher == null)
                    subscription.Context = SynchronizationContext.Current;
            }

            lock (_lock)
            {
                _subscriptions.Add(subscription);
            }
        }

        /// <summary>Removes the subscription(s) made with the same method of the same object.</summary>
        public void Unsubscribe(Action<TPayload> action)
        {
            lock (_lock)
            {
                _subscriptions.RemoveAll(subscription => subscription.IsDead || subscription.Matches(action));
            }
        }

        /// <summary>Delivers <paramref name="payload"/> to every live subscriber.</summary>
        public void Publish(TPayload payload)
        {
            List<Subscription> subscriptions;
            lock (_lock)
            {
                _subscriptions.RemoveAll(subscription => subscription.IsDead);
                subscriptions = new List<Subscription>(_subscriptions);
            }

            foreach (Subscription subscription in subscriptions)
                subscription.Deliver(payload);
        }

        private sealed class Subscription
        {
            private readonly WeakReference _target;
            private readonly MethodInfo _method;
            private readonly Action<TPayload> _staticAction;

            public Subscription(Action<TPayload> action)
            {
                if (action.Target == null)
                {
                    _staticAction = action;
                }
                else
                {
                    _target = new WeakReference(action.Target);
                    _method = action.Method;
                }
            }

            public Dispatcher Dispatcher { get; set; }

            public SynchronizationContext Context { get; set; }

            public bool IsDead
            {
                get { return _staticAction == null && !_target.IsAlive; }
            }

            public bool Matches(Action<TPayload> action)
            {
                if (_staticAction != null)
                    return _staticAction == action;
                return ReferenceEquals(_target.Target, action.Target) && _method == action.Method;
            }

            public void Deliver(TPayload payload)
            {
                Action<TPayload> action = GetAction();
                if (action == null)
                    return;

                if (Dispatcher != null)
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => action(payload)));
                else if (Context != null)
                    Context.Post(state => action((TPayload)state), payload);
                else
                    action(payload);
            }

            private Action<TPayload> GetAction()
            {
                if (_staticAction != null)
                    return _staticAction;
                object target = _target.Target;
                if (target == null)
                    return null;
                return (Action<TPayload>)Delegate.CreateDelegate(typeof(Action<TPayload>), target, _method);
            }
        }
    }
}
