namespace RentaZa.DAQami.Shared.Collections
{
    /// <summary>
    /// An item of a <see cref="PriorityProducerConsumerCollection{T}"/>.
    /// </summary>
    public interface IPriorityProducerConsumerCollectionItem
    {
        /// <summary>
        /// The priority level of the item; lower levels are taken first.
        /// </summary>
        int Priority { get; }
    }
}
