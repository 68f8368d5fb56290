namespace RentaZa.DAQami.Shared.Collections
{
    /// <summary>
    /// How a merge treats a key that the target dictionary already holds.
    /// </summary>
    public enum DuplicateHandlingMode
    {
        /// <summary>Throw an exception on a duplicate key.</summary>
        ThrowException,

        /// <summary>Write the source value over the target's value.</summary>
        ReplaceSource,

        /// <summary>Keep the target's value and skip the source entry.</summary>
        IgnoreNewItem
    }
}
