/*
 * Turns the failure of a background unit of work into a one-line audit text and records it. Report
 * logs the exception, builds the text through For, and saves it as an error audit. For joins a
 * named part from LogAgent, BizTalkLogAgent, MonitorAgent or Alarm, an optional configuration, the
 * reason from Reason, an optional hint such as BizTalkDtaHint, and the service name derived from
 * the audit Source. Reason and the hint both search the inner-exception chain for the first
 * SqlException, so a wrapped SQL error still yields a number-based text.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using System;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Builds and records the audit text a long-running service leaves in <c>GallerelAudit</c> when a
/// unit of work or a whole run dies. The Agent and Monitor Windows services have no console or UI
/// of their own, so <c>GallerelAudit</c> is the only Gallerel-side trace a failure leaves.
///
/// The text is deliberately operator actionable: it names the failing configuration (Log Agent,
/// Monitor Agent or Alarm) with its Id and, for a SQL failure, what the error means - with many
/// agents the operator can only aim the fix if it says which one. The full exception (stack trace
/// included) stays in the service's diagnostics log.
/// </summary>
public static class ServiceFailureAuditText
{
    /// <summary>Longest reason included in the text - a LoginException or a nested DAL error can
    /// run long enough to push the operator-facing part of a one-line audit off the screen.</summary>
    public const int MaxReasonLength = 300;

    /// <summary>
    /// Builds the audit text: what failed, the condensed reason, an optional operator hint and a
    /// pointer to the service's diagnostics file.
    /// </summary>
    /// <param name="whatFailed">What the service could not do, for example "Log Agent 'MyAgent' (Id 3)".</param>
    /// <param name="configuration">The configuration that failed, or null/empty when no specific one is
    /// known (a startup or authorization failure) - then <paramref name="whatFailed"/> already names it.</param>
    /// <param name="exception">The exception that ended it.</param>
    /// <param name="service">"Gallerel Agent" or "Gallerel Monitor" - the file the audit points at.</param>
    /// <param name="whatToCheck">An optional operator hint, for example "Check the DTA database name
    /// in the Log Agent configuration".</param>
    /// <returns>The audit text.</returns>
    public static string For(string whatFailed, string configuration, Exception exception, string service, string whatToCheck = null)
    {
        // Example: For("Log Agent 'A' (Id 3)", "", a SqlException numbered -2, "Gallerel Agent")
        // gives "Log Agent 'A' (Id 3) failed: the query timed out. Details are in the Gallerel
        // Agent diagnostics." A non-blank configuration X gives "... failed for X: ..." instead.
        // Blank means null, empty or whitespace only.
        var text = (string.IsNullOrWhiteSpace(configuration)
            ? whatFailed + " failed: " + Reason(exception) + "."
            : $"{whatFailed} failed for {configuration}: {Reason(exception)}.");

        // A blank hint is dropped. A non-blank hint gets its own period, so callers pass it
        // without trailing punctuation.
        if (!string.IsNullOrWhiteSpace(whatToCheck))
        {
            text += " " + whatToCheck + ".";
        }

        // The diagnostics pointer is always the last sentence, after the hint.
        return text + " Details are in the " + service + " diagnostics.";
    }

    /// <summary>
    /// Logs the failure in the service's own diagnostics and saves it as an audit, so it
    /// shows up in <c>GallerelAudit</c> like every other audit of the same service.
    /// </summary>
    /// <param name="logger">The service's logger (the file diagnostics).</param>
    /// <param name="auditManager">Where the audit is saved.</param>
    /// <param name="logAuditHelper">Supplies the CorrelationId and the audit Source.</param>
    /// <param name="whatFailed">See <see cref="For"/>.</param>
    /// <param name="configuration">See <see cref="For"/>.</param>
    /// <param name="exception">The exception that ended it.</param>
    /// <param name="whatToCheck">See <see cref="For"/>.</param>
    /// <returns>The audit text.</returns>
    public static string Report(ILogger logger, AuditManager auditManager, LogAuditHelper logAuditHelper, string whatFailed, string configuration, Exception exception, string whatToCheck = null)
    {
        // The exception is not checked here; a null one reaches Reason and throws
        // ArgumentNullException only after the error has been logged.
        ArgumentNullException.ThrowIfNull(logger);
        ArgumentNullException.ThrowIfNull(auditManager);
        ArgumentNullException.ThrowIfNull(logAuditHelper);

        // Logging comes first, so the full exception with its stack trace reaches the diagnostics
        // even if building the text or saving the audit throws.
        logger.LogError(exception, "{CorrelationId} {WhatFailed} failed for {Configuration}", logAuditHelper.CorrelationId, whatFailed, configuration);

        // The service name in the text comes from the helper's Source through ServiceOf rather
        // than from a parameter.
        string text = For(whatFailed, configuration, exception, ServiceOf(logAuditHelper.Source), whatToCheck);
        // Always saved with status ErrorOccurred at level Error, whatever the exception.
        auditManager.Save(logAuditHelper.CreateLog(text, LogAuditStatus.ErrorOccurred, LogAuditLevel.Error));

        return text;
    }

    /// <summary>The "Log Agent" named part, for example "Log Agent 'My Agent' (Id 3)".</summary>
    /// <param name="name">The Log Agent name - empty when the configuration could not be loaded at all.</param>
    /// <param name="id">The Log Agent Id (the LogAgentValueId for a Bulk one).</param>
    /// <returns>The "Log Agent" named part.</returns>
    public static string LogAgent(string name, long id)
    {
        return Named("Log Agent", name, id);
    }

    /// <summary>
    /// The "Log Agent" named part of a BizTalk DTA Log Agent, naming the DTA database too, so the
    /// line says which database broke.
    /// </summary>
    /// <param name="agent">The BizTalk DTA Log Agent.</param>
    /// <returns>The "Log Agent" named part, for example "Log Agent 'My Agent' (Id 3), DTA database 'BizTalkDTADb' on 'BTSSQL'".</returns>
    public static string BizTalkLogAgent(LogAgent agent)
    {
        ArgumentNullException.ThrowIfNull(agent);

        // Uses LogAgentValueId when LogAgentId is null, and reads the name through StandardItem.
        string part = LogAgent(((StandardItem)agent).Name, agent.LogAgentId ?? agent.LogAgentValueId);
        BizTalkLogAgent bizTalk = agent.BizTalkLogAgent;

        // The DTA part is added only when the database name is non-blank. The server name is
        // optional: database "Dta" with a blank server adds ", DTA database 'Dta'".
        if (bizTalk is not null && !string.IsNullOrWhiteSpace(bizTalk.DTADatabaseName))
        {
            part += string.IsNullOrWhiteSpace(bizTalk.DTAServerName)
                ? ", DTA database '" + bizTalk.DTADatabaseName + "'"
                : $", DTA database '{bizTalk.DTADatabaseName}' on '{bizTalk.DTAServerName}'";
        }

        return part;
    }

    /// <summary>
    /// An operator hint for the most common cause of a BizTalk DTA Log Agent failure - the DTA
    /// database name or server name in the Log Agent is wrong, so SQL Server cannot even open or
    /// see the database. Null for any other kind of failure.
    /// </summary>
    /// <param name="exception">The exception that ended the Log Agent.</param>
    /// <returns>The hint, or null.</returns>
    public static string BizTalkDtaHint(Exception exception)
    {
        // Null when the chain holds no SqlException; the pattern below is then false, so the
        // method returns null.
        int? number = FindSqlException(exception)?.Number;

        // These are the numbers Reason describes as an unreachable server (-1, 2, 53), a missing
        // table or view (208) and a database that cannot be opened (4060). A timeout (-2) or a
        // refused login (18456) gets no hint.
        return number is -1 or 2 or 53 or 208 or 4060
            ? "Check the DTA database and server name in the Log Agent configuration"
            : null;
    }

    /// <summary>The "Monitor Agent" named part, for example "Monitor Agent 'My Monitor' (Id 12)".</summary>
    /// <param name="name">The Monitor Agent name - empty when the configuration could not be loaded at all.</param>
    /// <param name="id">The Monitor Agent Id.</param>
    /// <returns>The "Monitor Agent" named part.</returns>
    public static string MonitorAgent(string name, long id)
    {
        return Named("Monitor Agent", name, id);
    }

    /// <summary>The "Alarm" named part, for example "Alarm (Id 7)" - Alarms have no name.</summary>
    /// <param name="id">The Alarm Id.</param>
    /// <returns>The "Alarm" named part.</returns>
    public static string Alarm(long id)
    {
        // Passing a null name makes Named use the Id-only form, so Alarm(7) gives "Alarm (Id 7)".
        return Named("Alarm", null, id);
    }

    /// <summary>
    /// Condenses an exception into a short, human reason: for a SQL error in the exception chain
    /// the reason says what the error NUMBER means, because that is what the operator acts on:
    /// error 208 is a missing object (a wrong or missing database or table name), error 4060 a
    /// database that is missing or unreachable. Otherwise it is the first line of the innermost
    /// exception's message.
    /// </summary>
    /// <param name="exception">The exception.</param>
    /// <returns>A one-line reason, at most <see cref="MaxReasonLength"/> characters.</returns>
    public static string Reason(Exception exception)
    {
        ArgumentNullException.ThrowIfNull(exception);

        // The SQL check runs first over the whole chain, so a SqlException inside a DAL wrapper
        // gets a number-based reason rather than the wrapper's message.
        SqlException sql = FindSqlException(exception);

        if (sql is not null)
        {
            string message = FirstLine(sql.Message);

            // Only 208 and the default case include the server's first message line. An unlisted
            // number N with message M gives "SQL error N: M", and a blank message leaves the text
            // ending in ": ".
            string meaning = sql.Number switch
            {
                -2 => "the query timed out",
                -1 or 2 or 53 => "the SQL Server cannot be reached",
                208 => "a table or view is missing (SQL error 208: " + message + ")",
                4060 => "the database cannot be opened, it does not exist or the service account has no access (SQL error 4060)",
                18456 => "the SQL Server login was refused (SQL error 18456)",
                _ => $"SQL error {sql.Number}: {message}",
            };

            return meaning;
        }

        // Without a SqlException, the innermost exception's message is used. Example: an
        // InvalidOperationException wrapping an exception with message "Disk full\r\nmore" gives
        // "Disk full".
        Exception inner = exception;

        while (inner.InnerException is not null)
        {
            inner = inner.InnerException;
        }

        string reason = FirstLine(inner.Message);

        // A blank innermost message falls back to the exception type name, so a non-SQL reason is
        // never empty.
        return string.IsNullOrEmpty(reason) ? inner.GetType().Name : reason;
    }

    /// <summary>The service part of an audit Source - the text before the first " - ", for
    /// example "Gallerel.LogAgentService".</summary>
    /// <param name="source">The audit Source.</param>
    /// <returns>The service name, or "service" when the Source is empty.</returns>
    private static string ServiceOf(string source)
    {
        // Example: "Gallerel.LogAgentService - Worker 2" gives "Gallerel.LogAgentService", while a
        // blank Source gives "service".
        if (string.IsNullOrWhiteSpace(source))
        {
            return "service";
        }

        int separator = source.IndexOf(" - ", StringComparison.Ordinal);

        // Requiring separator > 0 means there must be text before it. A Source with no separator,
        // or one that starts with " - ", is returned whole.
        return (separator > 0) ? source[..separator] : source;
    }

    /// <summary>A '{kind} '{name}' (Id {id})' part - an Id only when the name is unknown.</summary>
    /// <param name="kind">"Log Agent", "Monitor Agent" or "Alarm".</param>
    /// <param name="name">The name, or null/empty.</param>
    /// <param name="id">The Id.</param>
    /// <returns>The named part.</returns>
    private static string Named(string kind, string name, long id)
    {
        // A whitespace-only name counts as unknown and gives the Id-only form.
        return string.IsNullOrWhiteSpace(name) ? $"{kind} (Id {id})" : $"{kind} '{name}' (Id {id})";
    }

    /// <summary>The first SqlException of an exception chain.</summary>
    /// <param name="exception">The exception.</param>
    /// <returns>The SqlException, or null.</returns>
    private static SqlException FindSqlException(Exception exception)
    {
        // Walks from the outermost exception inward, so when several SqlExceptions are chained,
        // the outermost one is returned.
        for (Exception current = exception; current is not null; current = current.InnerException)
        {
            if (current is SqlException sql)
            {
                return sql;
            }
        }

        return null;
    }

    /// <summary>The first line of a message, trimmed and capped at <see cref="MaxReasonLength"/>.</summary>
    /// <param name="message">The message.</param>
    /// <returns>The first line.</returns>
    private static string FirstLine(string message)
    {
        // Blank messages become an empty string, which Reason then either replaces with the type
        // name or leaves empty in the SQL text.
        if (string.IsNullOrWhiteSpace(message))
        {
            return string.Empty;
        }

        // The first Trim drops leading blank lines. The split stops at the first CR or LF, so "
        // Timeout.\r\nStack" gives "Timeout.".
        string line = message.Trim().Split(['\r', '\n'], 2)[0].Trim();

        // Example: a 350-character line becomes its first 300 characters plus "…", 301 in all,
        // while a line of exactly 300 characters is unchanged.
        return (line.Length <= MaxReasonLength) ? line : line[..MaxReasonLength] + "…";
    }
}
