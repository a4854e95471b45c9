/*
 * Processing states, where members after Unprocessed are numbered implicitly, so Processed is 1
 * and Counted is 4.
 */
namespace Gallerel.Libraries.Model.Log
{
    public enum ProcessingState
    {
        Reindexing = -1,

        Unprocessed = 0,
        Processed,
        CompletedWithWarnings,
        Failed,
        Counted,
        Started = 5,
        Partial = 6,
        Overflowed = 7,
        New = 8,
        CountedxWithWarnings = 9,
        ExcludedxCounted = 10,
        Paused = 11,
        Error = Failed,
        Completed = Processed,
        OkWithWarning = CompletedWithWarnings,
        Reindex = Reindexing
    }
}
