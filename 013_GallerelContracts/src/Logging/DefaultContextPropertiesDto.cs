using System.Text.Json;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Logging
{
    /// <summary>
    /// DefaultContextProperties containing known keys.
    /// </summary>
    public struct DefaultContextPropertiesDto
    {
        /// <summary>
        /// The interchange id.
        /// </summary>
        public static string InterchangeID = "ExtendedProperties/1.0#InterchangeID";

        /// <summary>
        /// The message type name.
        /// </summary>
        public static string MessageTypeName = "ExtendedProperties/1.0#MessageTypeName";

        /// <summary>
        /// The end point name.
        /// </summary>
        public static string EndPointName = "ExtendedProperties/1.0#EndPointName";

        /// <summary>
        /// The message type extract from body.
        /// </summary>
        public static string MessageTypeExtractFromBody = "ExtendedProperties/1.0#MessageTypeExtractFromBody";

        /// <summary>
        /// The repository binding.
        /// </summary>
        public static string RepositoryBinding = "ExtendedProperties/1.0#RepositoryBinding";

        /// <summary>
        /// The integration name.
        /// </summary>
        public static string IntegrationName = "ExtendedProperties/1.0#IntegrationName";

        /// <summary>
        /// The service name.
        /// </summary>
        public static string ServiceName = "ExtendedProperties/1.0#ServiceName";

        /// <summary>
        /// The service system name.
        /// </summary>
        public static string ServiceSystemName = "ExtendedProperties/1.0#ServiceSystemName";

        /// <summary>
        /// The service direction.
        /// </summary>
        public static string ServiceDirection = "ExtendedProperties/1.0#ServiceDirection";

        /// <summary>
        /// The external service relation name.
        /// </summary>
        public static string ExternalServiceRelationName = "ExtendedProperties/1.0#ExternalServiceRelationName";

        /// <summary>
        /// The external service relation system name.
        /// </summary>
        public static string ExternalServiceRelationSystemName = "ExtendedProperties/1.0#ExternalServiceRelationSystemName";

        /// <summary>
        /// The internal service relation name.
        /// </summary>
        public static string InternalServiceRelationName = "ExtendedProperties/1.0#InternalServiceRelationName";

        /// <summary>
        /// The internal service relation direction.
        /// </summary>
        public static string InternalServiceRelationDirection = "ExtendedProperties/1.0#InternalServiceRelationDirection";

        /// <summary>
        /// The contract name.
        /// </summary>
        public static string ContractName = "ExtendedProperties/1.0#ContractName";

        /// <summary>
        /// The contract system name.
        /// </summary>
        public static string ContractSystemName = "ExtendedProperties/1.0#ContractSystemName";


        /// <summary>
        /// The LogText property.
        /// </summary>
        public static string LogText = "ExtendedProperties/1.0#LogText";

        /// <summary>
        /// The LogStatus property.
        /// </summary>
        public static string LogStatus = "ExtendedProperties/1.0#LogStatus";

        /// <summary>
        /// The source name.
        /// </summary>
        public static string SourceName = "ExtendedProperties/1.0#SourceName";

        /// <summary>
        /// The destination name.
        /// </summary>
        public static string DestinationName = "ExtendedProperties/1.0#DestinationName";

        /// <summary>
        /// The application InterchangeId.
        /// </summary>
        public static string ApplicationInterchangeId = "ExtendedProperties/1.0#ApplicationInterchangeId";

        /// <summary>
        /// The processing server name.
        /// </summary>
        public static string ProcessingServerName = "ExtendedProperties/1.0#ProcessingServerName";

        /// <summary>
        /// The filename
        /// </summary>
        public static string Filename = "ExtendedProperties/1.0#Filename";

        /// <summary>
        /// The full file path
        /// </summary>
        public static string FullFilePath = "ExtendedProperties/1.0#FullFilePath";

        /// <summary>
        /// Cached set of every key above, compared ordinally, so keys differing only in case are
        /// distinct. It is built once on first read and reused afterwards.
        /// </summary>
        static HashSet<string> keysCaseSensitive = null;
        /// <summary>
        /// Thread safe.
        /// </summary>
        /// <value>The keys case sensitive.</value>
        public static HashSet<string> KeysCaseSensitive
        {
            get
            {
                // Checking without the lock first keeps later reads from taking the lock. The
                // second check inside stops two threads that both saw null from each building the
                // set.
                if (keysCaseSensitive == null)
                {
                    lock (keysLock)
                    {
                        if (keysCaseSensitive == null)
                        {
                            lock (keysLock)
                            {
                                var keys = new HashSet<string>(StringComparer.Ordinal);
                                // Reflection reads every public static field of this struct, so
                                // each such field must hold a string or the Cast throws. The lock
                                // object is private and the key sets are properties, so neither is
                                // picked up.
                                foreach (string n in typeof(DefaultContextPropertiesDto).GetFields(BindingFlags.Public | BindingFlags.Static).Select(field => field.GetValue(null)).Cast<string>())
                                {
                                    keys.Add(n);
                                }
                                // Assigned only after the set is fully filled, so a reader that
                                // skips the lock never sees a partial set.
                                keysCaseSensitive = keys;
                            }
                        }
                    }
                }

                return keysCaseSensitive;
            }
        }

        /// <summary>
        /// Same keys as the case-sensitive set, but compared with OrdinalIgnoreCase. A lookup of
        /// "extendedproperties/1.0#logtext" matches LogText here but not in the other set.
        /// </summary>
        static HashSet<string> keysCaseInsensitive = null;
        /// <summary>
        /// Thread safe.
        /// </summary>
        /// <value>The keys case insensitive.</value>
        public static HashSet<string> KeysCaseInsensitive
        {
            get
            {
                // Same double-checked pattern as the case-sensitive set, sharing the same lock
                // object.
                if (keysCaseInsensitive == null)
                {
                    lock (keysLock)
                    {
                        if (keysCaseInsensitive == null)
                        {
                            lock (keysLock)
                            {
                                var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                                foreach (var n in typeof(DefaultContextPropertiesDto).GetFields(BindingFlags.Public | BindingFlags.Static).Select(field => field.GetValue(null)).Cast<string>())
                                {
                                    keys.Add(n);
                                }
                                keysCaseInsensitive = keys;
                            }
                        }
                    }
                }

                return keysCaseInsensitive;
            }
        }

        private static readonly object keysLock = new object();
    }
}
