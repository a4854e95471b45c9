namespace Gallerel.Agent.AzureLogicApps.Extensions;

/// <summary>
/// Compares dictionaries by their keys, as the event-stream records compare their tracked
/// properties: two null dictionaries match, a null and a non-null one do not.
/// </summary>
public static class DictionaryComparerExtensions
{
    public static bool AreKeysEqual<TKey, TValue>(IDictionary<TKey, TValue>? first, IDictionary<TKey, TValue>? second)
    {
        if (first == null || second == null)
        {
            return first == null && second == null;
        }

        return first.Count == second.Count && first.Keys.All(second.ContainsKey);
    }
}
