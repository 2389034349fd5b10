// The server's parts are static: the tests that start it run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
