/*
 * Turns MQ reason codes into operator-facing text: a one-line description, a list of commands for
 * fixing the problem, and a yes/no answer on whether a failure means the connection was lost or is
 * unavailable. All three methods are static lookups on the integer code with no shared state, so
 * they need no call order. The description and remediation lookups fall back to generic text for
 * unlisted codes and never return null. IsConnectionError only checks the reason code after the
 * completion code has passed its own test.
 */
namespace Gallerel.Agent.IBM.Services.Utilities;

public static class MQErrorHelper
{
    /// <summary>
    /// Gets description for common MQ reason codes
    /// </summary>
    public static string GetErrorDetails(int reasonCode)
    {
        // Unlisted codes reach the discard arm, which embeds the number, so 1234 yields "MQ Error
        // 1234 - Check IBM MQ documentation for details." Codes 2085, 2033, 2082, 2009, 2202 and
        // 2162 have a description here but no arm in GetRemediationSteps, so they get the generic
        // step there. A new code needs an arm in each method if it should have specific steps.
        return reasonCode switch
        {
            // Authorization/Permission errors
            2035 => "MQRC_NOT_AUTHORIZED - User lacks required permissions. Run setmqaut commands to grant access.",
            // Connection limit errors
            2059 => "MQRC_Q_MGR_NOT_AVAILABLE - Connection limit exceeded or QM unavailable. Check MAXINSTC on channel.",
            // Object not found
            2085 => "MQRC_UNKNOWN_OBJECT_NAME - Object not found. Verify name spelling (case-sensitive).",
            // Inhibited errors
            2016 => "MQRC_GET_INHIBITED - GET operations disabled on queue. Run ALTER QLOCAL(qname) GET(ENABLED).",
            2051 => "MQRC_PUT_INHIBITED - PUT operations disabled on queue. Run ALTER QLOCAL(qname) PUT(ENABLED).",
            // Response buffer errors
            3033 => "MQRCCF_CFSL_PARM_ID_ERROR - PCF response too large. Increase MAXMSGL or reduce batch size.",
            2033 => "MQRC_NO_MSG_AVAILABLE - No messages in queue (expected for browse/purge operations).",
            2082 => "MQRC_UNKNOWN_ALIAS_BASE_Q - Alias queue points to non-existent base queue.",
            // Connection errors
            2009 => "MQRC_CONNECTION_BROKEN - Connection to queue manager lost.",
            2202 => "MQRC_CONN_STOPPED - Connection was stopped by the queue manager.",
            2162 => "MQRC_Q_MGR_STOPPING - Queue manager is shutting down.",
            _ => $"MQ Error {reasonCode} - Check IBM MQ documentation for details."
        };
    }

    /// <summary>
    /// Gets remediation steps for common MQ errors
    /// </summary>
    /// <param name="reasonCode">MQ reason code</param>
    /// <param name="manager">Queue manager name</param>
    /// <param name="username">Optional: MQ username from config</param>
    /// <param name="channel">Optional: Server-connection channel name</param>
    /// <param name="objectName">Optional: Object name (queue, etc.)</param>
    public static string[] GetRemediationSteps(int reasonCode, string manager, string? username = null, string? channel = null, string? objectName = null)
    {
        // Placeholders keep the generated commands readable when the caller has no username or
        // channel, e.g. a null channel renders "DISPLAY CHANNEL(<channel-name>) MAXINSTC"; manager
        // has no fallback and is interpolated as given.
        var user = username ?? "<username>";
        var chl = channel ?? "<channel-name>";

        // Each call builds a new array from collection expressions; empty strings act as blank
        // separator lines and "#" entries as headings, so a caller can print one element per line.
        // Only 2035, 2059, 2016, 2051 and 3033 get specific steps. For 2016 and 2051, objectName
        // is substituted when supplied, otherwise a <qname> placeholder is used.
        return reasonCode switch
        {
            // Authorization errors
            2035 =>
            [
                "PERMISSION DENIED - Run these commands to fix:",
                "",
                "# Queue Manager access",
                $"setmqaut -m {manager} -t qmgr -p {user} +connect +inq +dsp",
                "",
                "# PCF command permissions",
                $"setmqaut -m {manager} -n SYSTEM.ADMIN.COMMAND.QUEUE -t queue -p {user} +put +inq +dsp",
                $"setmqaut -m {manager} -n SYSTEM.DEFAULT.MODEL.QUEUE -t queue -p {user} +get +inq +dsp",
                "",
                "# Queue permissions",
                $"setmqaut -m {manager} -n '**' -t queue -p {user} +inq +dsp +browse",
                "",
                "# Channel permissions",
                $"setmqaut -m {manager} -n '**' -t channel -p {user} +dsp",
                "",
                "# Then refresh security",
                "REFRESH SECURITY TYPE(AUTHSERV)"
            ],

            // Connection limit errors
            2059 =>
            [
                "CONNECTION LIMIT OR UNAVAILABLE - Check these:",
                "",
                "# 1. Verify QM is running",
                "dspmq",
                "",
                "# 2. Check channel connection limit",
                $"DISPLAY CHANNEL({chl}) MAXINSTC",
                "",
                "# 3. Increase if needed",
                $"ALTER CHANNEL({chl}) CHLTYPE(SVRCONN) MAXINSTC({999999999})",
                "",
                "# 4. Or reduce worker count in appsettings.json",
                "\"MaxParallelPcfConnections\": 4"
            ],

            // Inhibited errors
            2016 =>
            objectName != null
                ? ["GET INHIBITED - Enable with:", $"ALTER QLOCAL({objectName}) GET(ENABLED)"]
                : ["GET INHIBITED - Enable with:", "ALTER QLOCAL(<qname>) GET(ENABLED)"],

            2051 =>
            objectName != null
                ? ["PUT INHIBITED - Enable with:", $"ALTER QLOCAL({objectName}) PUT(ENABLED)"]
                : ["PUT INHIBITED - Enable with:", "ALTER QLOCAL(<qname>) PUT(ENABLED)"],

            // Response buffer errors
            3033 =>
            [
                "RESPONSE TOO LARGE - Fix with:",
                "",
                "# 1. Increase channel message length",
                $"ALTER CHANNEL({chl}) CHLTYPE(SVRCONN) MAXMSGL({104857600})",
                "",
                "# 2. Or reduce LcpTargetGroupSize in appsettings.json"
            ],

            _ =>
            [
                "Check IBM MQ documentation and AMQERR01.LOG for details."
            ]
        };
    }

    /// <summary>
    /// Determines if error indicates connection issue that needs retry or client rebuild
    /// </summary>
    public static bool IsConnectionError(int completionCode, int reasonCode)
    {
        // Completion code 2 = MQCC_FAILED
        if (completionCode != 2) return false;

        // Only these four codes count as connection errors, and only after the completion code
        // equals 2: (2, 2009) gives true, (2, 2035) gives false, and (1, 2009) gives false because
        // of the earlier check.
        return reasonCode switch
        {
            2009 => true, // MQRC_CONNECTION_BROKEN
            2059 => true, // MQRC_Q_MGR_NOT_AVAILABLE
            2162 => true, // MQRC_Q_MGR_STOPPING
            2202 => true, // MQRC_CONN_STOPPED
            _ => false
        };
    }
}
