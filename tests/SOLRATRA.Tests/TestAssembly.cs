using Xunit;

// Tests share the registry, the power-scheme store and process-wide singletons, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
