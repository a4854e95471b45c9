namespace Gallerel.Agent.NonEvents.DataPipelines.Abstractions;

/// <summary>
/// The transport-policy decision the schedule orchestration applies to a
/// view's source query for a collection cycle. This is the orthogonal
/// companion of <see cref="CollectionState"/>: the state says WHAT the
/// collector reports, the mode says WHETHER the query is attempted at all.
/// </summary>
public enum CollectionMode
{
    /// <summary>
    /// The normal mode: the source is queried and a fresh report replaces
    /// the previous one.
    /// </summary>
    QuerySource,

    /// <summary>
    /// The completed-cycle rule: the previous cycle reported a terminal
    /// Success verdict, the window has not changed since, and the
    /// unfiltered source count matched that verdict. The collector
    /// re-emits the previous report unchanged, without querying the
    /// source or touching the report archive or statistics.
    /// </summary>
    SkipQuery
}
