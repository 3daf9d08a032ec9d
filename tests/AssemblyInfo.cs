using Xunit;

// The program's core holds process-wide singletons (CommandMgr, Logger, the log-message table): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
