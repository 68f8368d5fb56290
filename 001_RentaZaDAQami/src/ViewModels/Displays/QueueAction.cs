namespace RentaZa.DAQami.ViewModels.Displays {
    /// <summary>
    /// represents the queue action that is performed when DataAvailable fires
    /// </summary>
    public enum QueueAction {
        /// <summary>
        /// This is applied when DataAvailable fires.
        /// </summary>
        Enqueue,

        Dequeue
    }
}
