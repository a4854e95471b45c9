/*
 * A thread-safe cache, shared process-wide through static methods, that maps a URL to its last
 * ETag.
 */
using System.Collections.Concurrent;

namespace Gallerel.Libraries.Utils
{
    public static class ETagStore
    {
        static readonly ConcurrentDictionary<string, string> _eTags = new ConcurrentDictionary<string, string>();

        public static void AddOrUpdate(string url, string value)
        {
            // The indexer inserts or overwrites, so the latest value wins.
            _eTags[url] = value;
        }

        public static string GetValue(string url)
        {
            string value;

            if (_eTags.TryGetValue(url, out value))
            {
                return _eTags[url];
            }

            // An unknown URL returns null.
            return null;
        }
    }

}
