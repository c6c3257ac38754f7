using Xunit;

// The device tests answer within the protocols' short reply waits, so no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
