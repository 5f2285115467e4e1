using Xunit;

// The scene, the engine and the settings are static, as in the player: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
