using Xunit;

// The driver stand-in is one process-wide set of boards: tests that scan on it run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
