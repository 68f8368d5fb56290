// Stand-in for Prism 4's Microsoft.Practices.Prism.Events.ThreadOption (only the values this
// program needs): on which thread a subscriber of an event is called.
namespace Microsoft.Practices.Prism.Events
{
    public enum ThreadOption
    {
        /// <summary>On the thread that publishes the event, before Publish returns.</summary>
        PublisherThread,

        /// <summary>Queued to the UI thread (the dispatcher of the thread that subscribed).</summary>
        UIThread
    }
}
