// Stand-in for Apache.NMS.Util (not served): destination names resolved on a session, broker URIs read from settings.
namespace Apache.NMS.Util
{
    public static class SessionUtil
    {
        /// <summary>"queue://name" and "topic://name" (a destination's own string form) keep their kind; a plain name takes defaultType.</summary>
        public static IDestination GetDestination(ISession session, string destinationName, DestinationType defaultType = DestinationType.Queue)
        {
            if (destinationName.StartsWith("queue://", StringComparison.OrdinalIgnoreCase))
                return session.GetQueue(destinationName.Substring("queue://".Length));
            if (destinationName.StartsWith("topic://", StringComparison.OrdinalIgnoreCase))
                return session.GetTopic(destinationName.Substring("topic://".Length));
            return defaultType is DestinationType.Topic or DestinationType.TemporaryTopic
                ? session.GetTopic(destinationName)
                : session.GetQueue(destinationName);
        }
    }

    public static class URISupport
    {
        /// <summary>The connection string as a URI; its text is kept whole (ConnectionFactory maps it to the STOMP port).</summary>
        public static Uri CreateCompatibleUri(string uriString) => new Uri(uriString.Trim(), UriKind.Absolute);
    }

    /// <summary>Message properties by name, in the order they were set or received.</summary>
    public class PrimitiveMap : IPrimitiveMap
    {
        private readonly System.Collections.Specialized.OrderedDictionary _values = new System.Collections.Specialized.OrderedDictionary();

        public int Count => _values.Count;
        public System.Collections.ICollection Keys => _values.Keys;
        public object this[string key] { get => _values[key]; set => _values[key] = value; }
        public void SetString(string key, string value) => _values[key] = value;
    }
}
