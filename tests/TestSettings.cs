using Xunit;

// The test classes run one after another: run side by side, Mono (6.8) crashed natively now and then
// at their start, and several classes share the registry, the current language and the route cache.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
