using Xunit;

// The engine stand-in and the module's managers are process-wide singletons, as in Unity: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
