/*
 * Holds the SQL text for four read-only queries over the BizTalk tracking tables, each filtered to
 * one application through the @ApplicationName parameter, which the caller must bind. Three read
 * dtav_ServiceFacts alone and group per service; the message type query joins message in/out
 * events to message and service facts so it can filter by application and group by schema.
 * LastSeen uses ISNULL(dtEndTime, dtStartTime), so an instance still running counts by its start:
 * start 10:00 with no end gives LastSeen 10:00. The activity and port queries sort by LastSeen
 * descending, the other two by count descending.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// The raw string literals drop the indentation up to the closing quotes, so the SQL text carries
/// no leading spaces from the C# layout. The application name match uses plain equality, so case
/// sensitivity follows the database collation. The message type query skips rows whose schema name
/// is null or empty, so messages without a schema are not counted.
/// </summary>
internal static class BizTalkDtaSql
{
    // Activity summary: service instance counts, state distribution, and date range per service of an application
    public const string GetActivityByApplication = """
        SELECT
            sf.strServiceName                   AS ServiceName,
            sf.strAssemblyName                  AS AssemblyName,
            MIN(sf.dtStartTime)                 AS FirstSeen,
            MAX(ISNULL(sf.dtEndTime, sf.dtStartTime)) AS LastSeen,
            COUNT(*)                            AS InstanceCount,
            SUM(CASE WHEN sf.nState IN (16, 32, 64) THEN 1 ELSE 0 END) AS CompletedCount,
            SUM(CASE WHEN sf.nState IN (4, 128)      THEN 1 ELSE 0 END) AS FailedOrTerminatedCount
        FROM dtav_ServiceFacts sf
        WHERE sf.strApplicationName = @ApplicationName
        GROUP BY sf.strServiceName, sf.strAssemblyName
        ORDER BY LastSeen DESC;
        """;

    // Active ports: services of the application with tracked activity (nServiceClassId 1, 2, 4)
    public const string GetActivePortsByApplication = """
        SELECT
            sf.strServiceName       AS PortName,
            COUNT(*)                AS MessageCount,
            MIN(sf.dtStartTime)     AS FirstSeen,
            MAX(ISNULL(sf.dtEndTime, sf.dtStartTime)) AS LastSeen
        FROM dtav_ServiceFacts sf
        WHERE sf.strApplicationName = @ApplicationName
          AND sf.nServiceClassId IN (1, 2, 4)
        GROUP BY sf.strServiceName
        ORDER BY LastSeen DESC;
        """;

    // Message type usage: document specs handled by the application, by count
    public const string GetMessageTypeUsage = """
        SELECT
            mf.strSchemaName        AS DocumentSpec,
            COUNT(*)                AS MessageCount,
            MIN(mf.dtTimestamp)     AS FirstSeen,
            MAX(mf.dtTimestamp)     AS LastSeen
        FROM dta_MessageInOutEvents mio
        INNER JOIN dtav_MessageFacts mf ON mio.uidMessageInstanceId = mf.uidMessageId
        INNER JOIN dtav_ServiceFacts sf ON mio.uidServiceInstanceId = sf.uidServiceInstanceId
        WHERE sf.strApplicationName = @ApplicationName
          AND mf.strSchemaName IS NOT NULL
          AND mf.strSchemaName <> ''
        GROUP BY mf.strSchemaName
        ORDER BY MessageCount DESC;
        """;

    // Failed service instances: states 4 and 128
    public const string GetFailedServiceInstances = """
        SELECT
            sf.strServiceName       AS ServiceName,
            sf.nState               AS ServiceState,
            COUNT(*)                AS InstanceCount,
            MIN(sf.dtStartTime)     AS FirstSeen,
            MAX(ISNULL(sf.dtEndTime, sf.dtStartTime)) AS LastSeen
        FROM dtav_ServiceFacts sf
        WHERE sf.strApplicationName = @ApplicationName
          AND sf.nState IN (4, 128)
        GROUP BY sf.strServiceName, sf.nState
        ORDER BY InstanceCount DESC;
        """;
}
