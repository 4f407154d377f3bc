using Xunit;

// The tests run one after another: Mono's application domains (see OwnDomain) are not safe to create while other
// test threads load types.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
