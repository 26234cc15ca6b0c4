using Xunit;

// The library keeps process-wide singletons (configuration, memory cache, node registry, timer),
// so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
