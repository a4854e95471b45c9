namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// A scoped cycle session — knows only its own items, no knowledge of other providers.
/// </summary>
public interface ICycleSession<in TKey>
{
    /// <summary>
    /// TKey is contravariant, so a session typed for object also accepts string keys.
    /// </summary>
    void RanThisCycle(Guid configurationId);
    void MarkResourceAsSeen(TKey key, Guid configurationId);
}
