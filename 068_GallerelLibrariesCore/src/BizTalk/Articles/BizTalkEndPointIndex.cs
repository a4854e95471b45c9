/*
 * Indexes an environment's endpoints by application so that receive ports, send ports and
 * orchestrations can be resolved to endpoint ids. From groups each usable endpoint under its
 * trimmed LogText, which is used as the application name. Each query looks up that group and
 * filters its entries by type id and by full or application-stripped name. Results are returned as
 * distinct ids in ascending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.BizTalk.Articles
{
    /// <summary>
    /// A narrow application|Name -> endpoint index over the environment's endpoints: resolves the
    /// endpoints of named receive ports, send ports and orchestrations. Type: 1 = Receive Port,
    /// 2/3 = Send Port (dynamic included), 4/5 = Logical Receive/Send (orchestration endpoints).
    /// </summary>
    public sealed class BizTalkEndPointIndex
    {
        public const int ReceiveTypeId = 1;
        public const int SendTypeId = 2;
        public const int DynamicSendTypeId = 3;
        public const int LogicalReceiveTypeId = 4;
        public const int LogicalSendTypeId = 5;

        /// <summary>
        /// True for type ids 1 through 5 inclusive. Null and any other id give false.
        /// </summary>
        public static bool IsPortType(int? endPointTypeId) =>
            endPointTypeId is >= ReceiveTypeId and <= LogicalSendTypeId;

        /// <summary>
        /// A shared instance with no entries; every query on it returns an empty list.
        /// </summary>
        public static BizTalkEndPointIndex Empty { get; } = new BizTalkEndPointIndex();

        /// <summary>
        /// Application keys compare case-insensitively. Endpoints without a LogText are grouped
        /// under the empty key, which Ids never looks up.
        /// </summary>
        private readonly Dictionary<string, List<Entry>> _byApplication = new Dictionary<string, List<Entry>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Counts every entry added, including entries whose names repeat.
        /// </summary>
        public int Count { get; private set; }

        public static BizTalkEndPointIndex From(IEnumerable<EndPoint> endPoints)
        {
            var index = new BizTalkEndPointIndex();
            foreach (var endPoint in endPoints ?? Enumerable.Empty<EndPoint>())
            {
                // Endpoints lacking an id, a non-blank name or a type are left out and not
                // counted.
                if (endPoint?.EndPointId is null ||
                    string.IsNullOrWhiteSpace(endPoint.Name) ||
                    endPoint.EndPointType is null)
                {
                    continue;
                }

                var application = (endPoint.LogText ?? string.Empty).Trim();
                if (!index._byApplication.TryGetValue(application, out var entries))
                {
                    entries = new List<Entry>();
                    index._byApplication[application] = entries;
                }

                entries.Add(new Entry(endPoint.EndPointId.Value, endPoint.EndPointType.EndPointTypeId, endPoint.Name.Trim(), (endPoint.URI ?? string.Empty).Trim(), application));
                index.Count++;
            }

            return index;
        }

        public IReadOnlyList<int> OfReceivePort(string applicationName, string receivePortName) =>
            Ids(applicationName, entry => entry.TypeId == ReceiveTypeId && entry.NameIs(receivePortName));

        public IReadOnlyList<int> OfSendPort(string applicationName, string sendPortName) =>
            Ids(applicationName, entry => entry.TypeId is SendTypeId or DynamicSendTypeId && entry.NameIs(sendPortName));

        /// <summary>
        /// The ids of the logical receive and send endpoints whose plain name contains
        /// <c>_</c> + the orchestration's full name + <c>_</c>.
        /// </summary>
        public IReadOnlyList<int> OfOrchestration(string applicationName, string orchestrationFullName)
        {
            if (string.IsNullOrWhiteSpace(orchestrationFullName))
            {
                return Array.Empty<int>();
            }

            var marker = "_" + orchestrationFullName.Trim() + "_";
            // Both logical types count. The marker may appear anywhere in the plain name and is
            // compared case-insensitively.
            return Ids(applicationName, entry => entry.TypeId is LogicalReceiveTypeId or LogicalSendTypeId &&
                entry.PlainName.IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Trims the name, then strips a leading "application." prefix case-insensitively, so
        /// ("MyApp.OrdersIn", "MyApp") gives "OrdersIn". A blank application makes the prefix just
        /// ".", which the length check rejects, so nothing is stripped.
        /// </summary>
        public static string PlainName(string name, string applicationName)
        {
            var normalized = (name ?? string.Empty).Trim();
            var prefix = (applicationName ?? string.Empty).Trim() + ".";
            return prefix.Length > 1 && normalized.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                ? normalized[prefix.Length..]
                : normalized;
        }

        /// <summary>
        /// A blank or unknown application returns an empty list. Matches are reduced to distinct
        /// ids sorted ascending, so an id held twice appears once.
        /// </summary>
        private IReadOnlyList<int> Ids(string applicationName, Func<Entry, bool> matches)
        {
            var application = (applicationName ?? string.Empty).Trim();
            if (application.Length == 0 || !_byApplication.TryGetValue(application, out var entries))
            {
                return Array.Empty<int>();
            }

            return entries.Where(matches).Select(entry => entry.Id).Distinct().OrderBy(id => id).ToList();
        }

        /// <summary>
        /// One endpoint held under its application. Its plain name is computed once, at
        /// construction.
        /// </summary>
        private sealed class Entry
        {
            public Entry(int id, int typeId, string name, string uri, string application)
            {
                Id = id;
                TypeId = typeId;
                Name = name;
                Uri = uri;
                PlainName = BizTalkEndPointIndex.PlainName(name, application);
            }

            public int Id { get; }
            public int TypeId { get; }
            public string Name { get; }
            public string PlainName { get; }
            public string Uri { get; }

            /// <summary>
            /// A blank port name never matches. Otherwise the trimmed name is compared
            /// case-insensitively with both the full and the plain name. So "OrdersIn" and
            /// "MyApp.OrdersIn" both find an endpoint named "MyApp.OrdersIn" in MyApp.
            /// </summary>
            public bool NameIs(string portName) =>
                !string.IsNullOrWhiteSpace(portName) &&
                (string.Equals(Name, portName.Trim(), StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(PlainName, portName.Trim(), StringComparison.OrdinalIgnoreCase));
        }
    }
}
