// The classic hosts write their README beside the test binaries, so the host tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
