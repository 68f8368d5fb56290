/*
 * Abstract base for commands that adds start and completion events to the ICommand contract.
 * Subclasses supply CanExecute and Execute and call the protected Fire methods to notify
 * listeners. All three events store handlers in private delegate fields updated without locks.
 * CanExecuteChanged is passed to Util.InvokeOnUIThread, while CommandStarted and CommandCompleted
 * are raised on whatever thread calls their Fire method.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;

using RentaZa.DAQami.Helpers;


namespace RentaZa.DAQami.Commands
{
	public abstract class CommandBase : ICommand
	{
        #region ICommand Implementation

        /// <summary>
        /// Add and remove use a compare-and-swap loop: read the current delegate, build the
        /// combined or reduced one, and store it only if the field still holds what was read. If
        /// another thread changed it in between, the loop retries, so no subscription is lost. This
        /// works without a lock because delegates are immutable.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                EventHandler handler, newHandler;
                do
                {
                    handler = this.CanExecuteChangedInternal;
                    newHandler = (EventHandler)Delegate.Combine(handler, value);
                }
                while (Interlocked.CompareExchange(ref this.CanExecuteChangedInternal, newHandler, handler) != handler);
            }
            remove
            {
                EventHandler handler, newHandler;
                do
                {
                    handler = this.CanExecuteChangedInternal;
                    newHandler = (EventHandler)Delegate.Remove(handler, value);
                }
                while (Interlocked.CompareExchange(ref this.CanExecuteChangedInternal, newHandler, handler) != handler);
            }
        }
        /// <summary>
        /// Starts as an empty delegate so raising needs no null check. Removing every subscriber
        /// still leaves this no-op handler in place.
        /// </summary>
        private EventHandler CanExecuteChangedInternal = delegate { };

        /// <summary>
        /// Passes the invocation to Util.InvokeOnUIThread with DispatcherPriority.Send, the highest
        /// WPF dispatcher priority. The handler list is read when the lambda runs, not when this
        /// method is called.
        /// </summary>
        protected void FireCanExecuteChangedEvent()
        {
            Util.InvokeOnUIThread(
                () => { this.CanExecuteChangedInternal(this, EventArgs.Empty); }, 
                System.Windows.Threading.DispatcherPriority.Send);
        }

        /// <summary>
        /// Subclasses should call FireCanExecuteChangedEvent whenever the result of this method may
        /// change, so bound controls query it again.
        /// </summary>
        public abstract bool CanExecute(object parameter);            
        public abstract void Execute(object parameter);
        
        #endregion
        #region Execute Event Implementations

        public event EventHandler<EventArgs> CommandStarted
        {
            add
            {
                EventHandler<EventArgs> handler, newHandler;
                do
                {
                    handler = this.CommandStartedInternal;
                    newHandler = (EventHandler<EventArgs>)Delegate.Combine(handler, value);
                }
                while (Interlocked.CompareExchange(ref this.CommandStartedInternal, newHandler, handler) != handler);
            }
            remove
            {
                EventHandler<EventArgs> handler, newHandler;
                do
                {
                    handler = this.CommandStartedInternal;
                    newHandler = (EventHandler<EventArgs>)Delegate.Remove(handler, value);
                }
                while (Interlocked.CompareExchange(ref this.CommandStartedInternal, newHandler, handler) != handler);
            }
        }
        private EventHandler<EventArgs> CommandStartedInternal = delegate { };

        /// <summary>
        /// Runs handlers synchronously on the caller's thread, unlike CanExecuteChanged.
        /// </summary>
        protected void FireCommandStartedEvent()
        {
            this.CommandStartedInternal(this, EventArgs.Empty);
        }

                
        public event EventHandler<CommandCompletedEventArgs> CommandCompleted
        {
            add
            {
                EventHandler<CommandCompletedEventArgs> handler, newHandler;
                do
                {
                    handler = this.CommandCompletedInternal;
                    newHandler = (EventHandler<CommandCompletedEventArgs>)Delegate.Combine(handler, value);
                }
                while (Interlocked.CompareExchange(ref this.CommandCompletedInternal, newHandler, handler) != handler);
            }
            remove
            {
                EventHandler<CommandCompletedEventArgs> handler, newHandler;
                do
                {
                    handler = this.CommandCompletedInternal;
                    newHandler = (EventHandler<CommandCompletedEventArgs>)Delegate.Remove(handler, value);
                }
                while (Interlocked.CompareExchange(ref this.CommandCompletedInternal, newHandler, handler) != handler);
            }
        }
        private EventHandler<CommandCompletedEventArgs> CommandCompletedInternal = delegate { };

        /// <summary>
        /// Wraps this command, the parameter it ran with and its result in one args object.
        /// Handlers run synchronously on the caller's thread.
        /// </summary>
        protected void FireCommandCompletedEvent(object parameter, object result)
        {
            this.CommandCompletedInternal(this, new CommandCompletedEventArgs(this, parameter, result));
        }
        #endregion
	}
}
