/*
 * Defines a fixed set of context-property key strings that all share one prefix, and offers them
 * as two sets built on first use for fast membership checks: one matching exactly and one ignoring
 * case. Both getters fill their set by reflecting over every public static field of the struct.
 * Adding a new public static string field therefore adds it to both sets, and every such field
 * must hold a string. The two getters share one lock object and build each set once. After that,
 * every call returns that same set instance, so a change made through it by one caller is seen by
 * all.
 */
using System.Reflection;

namespace Gallerel.Libraries.Contracts.LogRestApi;

/// <summary>
/// Use default context properties for indexing data on the Insights and Analytics data tables
/// </summary>
public struct DefaultContextProperties
{
    /// <summary>
    /// Gets the Case sensitive keys.
    /// </summary>
    public static HashSet<string> KeysCaseSensitive
    {
        get
        {
            // Fast path: once the set exists it is returned without taking the lock.
            if (keysCaseSensitive is null)
            {
                // Only callers that find no set reach this lock; it makes the build below run on
                // one thread at a time.
                lock (keysLock)
                {

                    // Checked again inside the lock because another thread may have built the set
                    // while this one waited; without this check the set would be built a second
                    // time and replaced.
                    if (keysCaseSensitive is null)
                    {
                        // C# locks are re-entrant, so taking keysLock again on the thread that
                        // already holds it does not block.
                        lock (keysLock)
                        {
                            // StringComparer.Ordinal makes lookups exact:
                            // "ExtendedProperties/1.0#logtext" is not found, while the exact
                            // LogText value is.
                            HashSet<string> keys = new HashSet<string>(StringComparer.Ordinal);

                            // Static|Public selects only public static fields, so the private
                            // cache fields, the lock and the two properties are left out.
                            // GetValue(null) reads each static value, and Cast<string> throws
                            // InvalidCastException if any selected field is not a string.
                            foreach (string key in typeof(DefaultContextProperties).GetFields(BindingFlags.Static | BindingFlags.Public).Select(field => field.GetValue(null)).Cast<string>())
                            {
                                // HashSet.Add ignores a value already present, so two fields
                                // holding the same key give one entry.
                                keys.Add(key);
                            }

                            keysCaseSensitive = keys;
                        }
                    }
                }
            }
            return keysCaseSensitive;
        }
    }

    /// <summary>
    /// Gets the Case insensitive keys.
    /// </summary>
    public static HashSet<string> KeysCaseInsensitive
    {
        get
        {
            if (keysCaseInsensitive is null)
            {
                // Shares keysLock with KeysCaseSensitive, so building either set waits while the
                // other is being built.
                lock (keysLock)
                {

                    // Re-checked under the lock for the same reason as in KeysCaseSensitive.
                    if (keysCaseInsensitive is null)
                    {
                        lock (keysLock)
                        {
                            // OrdinalIgnoreCase lets "extendedproperties/1.0#LOGTEXT" match the
                            // LogText key; this comparer is the only difference from
                            // KeysCaseSensitive.
                            HashSet<string> keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                            foreach (string key in typeof(DefaultContextProperties).GetFields(BindingFlags.Static | BindingFlags.Public).Select(field => field.GetValue(null)).Cast<string>())
                            {
                                // Keys that differ only in letter case collapse to one entry here
                                // but stay separate in the case-sensitive set.
                                keys.Add(key);
                            }

                            keysCaseInsensitive = keys;
                        }
                    }
                }
            }
            return keysCaseInsensitive;
        }
    }

    /// <summary>
    /// Interchange Id <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string InterchangeID = "ExtendedProperties/1.0#InterchangeID";

    /// <summary>
    /// Message Type Name <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string MessageTypeName = "ExtendedProperties/1.0#MessageTypeName";

    /// <summary>
    /// Encoding <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string Encoding = "ExtendedProperties/1.0#Encoding";

    /// <summary>
    /// Message Type Extract From Body <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string MessageTypeExtractFromBody = "ExtendedProperties/1.0#MessageTypeExtractFromBody";

    /// <summary>
    /// Repository Binding <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string RepositoryBinding = "ExtendedProperties/1.0#RepositoryBinding";

    /// <summary>
    /// Integration Name <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string IntegrationName = "ExtendedProperties/1.0#IntegrationName";

    /// <summary>
    /// Service Name <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string ServiceName = "ExtendedProperties/1.0#ServiceName";

    /// <summary>
    /// Service System Name <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string ServiceSystemName = "ExtendedProperties/1.0#ServiceSystemName";

    /// <summary>
    /// Service Direction <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string ServiceDirection = "ExtendedProperties/1.0#ServiceDirection";

    /// <summary>
    /// External Service Relation Name <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string ExternalServiceRelationName = "ExtendedProperties/1.0#ExternalServiceRelationName";

    /// <summary>
    /// External Service Relation System Name <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string ExternalServiceRelationSystemName = "ExtendedProperties/1.0#ExternalServiceRelationSystemName";

    /// <summary>
    /// Internal Service Relation Name <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string InternalServiceRelationName = "ExtendedProperties/1.0#InternalServiceRelationName";

    /// <summary>
    /// Internal Service Relation Direction <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string InternalServiceRelationDirection = "ExtendedProperties/1.0#InternalServiceRelationDirection";

    /// <summary>
    /// Contract Name <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string ContractName = "ExtendedProperties/1.0#ContractName";

    /// <summary>
    /// Contract System Name <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string ContractSystemName = "ExtendedProperties/1.0#ContractSystemName";

    /// <summary>
    /// Log Text <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string LogText = "ExtendedProperties/1.0#LogText";

    /// <summary>
    /// Log Status <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string LogStatus = "ExtendedProperties/1.0#LogStatus";

    /// <summary>
    /// Source Name <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string SourceName = "ExtendedProperties/1.0#SourceName";

    /// <summary>
    /// Destination Name <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string DestinationName = "ExtendedProperties/1.0#DestinationName";

    /// <summary>
    /// Application Interchange Id <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string ApplicationInterchangeId = "ExtendedProperties/1.0#ApplicationInterchangeId";

    /// <summary>
    /// Processing Server Name <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string ProcessingServerName = "ExtendedProperties/1.0#ProcessingServerName";

    /// <summary>
    /// Filename <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string Filename = "ExtendedProperties/1.0#Filename";

    /// <summary>
    /// Full File Path <br />
    /// <br />
    /// Data type: string
    /// </summary>
    public static string FullFilePath = "ExtendedProperties/1.0#FullFilePath";

    /// <summary>
    /// The keys case sensitive
    /// </summary>
    private static volatile HashSet<string> keysCaseSensitive = null;
    /// <summary>
    /// The keys case insensitive
    /// </summary>
    private static volatile HashSet<string> keysCaseInsensitive = null;
    /// <summary>
    /// The keys lock
    /// </summary>
    private static readonly object keysLock = new object();
}
