using System.Collections.Concurrent;

namespace Gallerel.Libraries.Api.Extensions
{
    /// <summary>
    /// Holds a store of ETags per URI.
    /// Writes and Reads are thread safe.
    /// </summary>
    public static class ETagStore
    {
        /// <summary>
        /// Grows without bound: entries are only added or replaced, never removed.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> _eTags = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Saves query to API with its result ETag (hash) for caching.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="value"></param>
        public static void AddOrUpdate(string url, string value)
        {
            _eTags[url] = value;
        }

        /// <summary>
        /// Gets saved ETag for query against API.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetValue(string url)
        {
            string item;

            // The value is read a second time by indexer; a concurrent update between the two
            // reads gives the newer value.
            if (_eTags.TryGetValue(url, out item))
            {
                return _eTags[url];
            }

            return null;
        }
    }
}
