using Gallerel.Contracts.Logging;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.AzureLogicApps.Extensions;

/// <summary>
/// Extensions for <see cref="IDictionary{TKey, TValue}"/> objects.
/// </summary>
public static class DictionaryExtensions
{
    /// <summary>
    /// Merge items and discard duplicates in right hand dictionaries, the primary dictionary is the self one.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="K"></typeparam>
    /// <typeparam name="V"></typeparam>
    /// <param name="me"></param>
    /// <param name="others"></param>
    /// <returns></returns>
    public static T MergeLeft<T, K, V>(this T me, params IDictionary<K, V>[] others)
        where T : IDictionary<K, V>, new()
    {
        // This builds a new map and leaves me and others unchanged. It uses T's default key
        // comparer, not the comparer of me.
        T newMap = new T();
        foreach (IDictionary<K, V> src in
            new List<IDictionary<K, V>> { me }.Concat(others)) {
                foreach (KeyValuePair<K, V> p in src)
                    if (!newMap.ContainsKey(p.Key))
                        newMap[p.Key] = p.Value;
            }
        return newMap;
    }

    /// <summary>
    /// Adds the <paramref name="value"/> to the dictionary <paramref name="context"/>.
    /// <para>If the value is a known default field, then use the default field instead of tracked properties.</para>
    /// </summary>
    /// <param name="context"></param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static Dictionary<string, string> AddTrackedProperty(this Dictionary<string, string> context, string key, string value)
    {
        if (DefaultContextPropertiesDto.KeysCaseInsensitive.Contains(key))
        {
            // A default key goes in as given, and Add throws if the key is already present.
            context.Add(key, value);
        }
        else
        {
            // Other keys get the prefix and keep the first value stored.
            context.AddIfNotFound($"Tracked Property # {key}", value);
        }

        return context;
    }

    /// <summary>
    /// Adds the <paramref name="value"/> to the dictionary <paramref name="context"/> if the <paramref name="key"/> is missing or use the existing value.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static Dictionary<string, string> AddIfNotFound(this Dictionary<string, string> context, string key, string value)
    {
        // An existing value is kept and the new one is dropped.
        if (!context.ContainsKey(key))
            context.Add(key, value);

        return context;
    }
}
