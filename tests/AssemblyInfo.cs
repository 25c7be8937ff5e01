using Xunit;

// The parts keep process-wide state (DEBUG switches, log files, fixed ports): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
