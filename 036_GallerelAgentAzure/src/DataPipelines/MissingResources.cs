namespace Gallerel.Agent.Azure.DataPipelines;

/// <summary>
/// Remembers what a collector reported in earlier cycles and hands back, marked deleted, what it
/// has not found for <paramref name="deletionThreshold"/> cycles in a row (the agent's collectors
/// wait three), so the processors remove those resources.
/// </summary>
internal sealed class MissingResources<T>(Func<T, string> key, Action<T> markDeleted, int deletionThreshold = 3)
{
    private readonly Dictionary<string, (T Item, int Missed)> _known = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Records this cycle's items and returns those missing long enough, marked deleted.</summary>
    public List<T> Update(IEnumerable<T> seen)
    {
        var seenKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in seen)
        {
            seenKeys.Add(key(item));
            _known[key(item)] = (item, 0);
        }

        var deleted = new List<T>();
        foreach (var (itemKey, entry) in _known.ToList())
        {
            if (seenKeys.Contains(itemKey))
            {
                continue;
            }

            if (entry.Missed + 1 < deletionThreshold)
            {
                _known[itemKey] = (entry.Item, entry.Missed + 1);
                continue;
            }

            _known.Remove(itemKey);
            markDeleted(entry.Item);
            deleted.Add(entry.Item);
        }

        return deleted;
    }
}
