/*
 * Sorts an exception from an MCP call into a refused caller or an unreachable server, and picks
 * the message an operator can act on. Chain walks an exception with its inner and aggregated
 * causes, and every check here searches it, so a status buried under wrappers still counts.
 * ToolFailureLog keeps the first transport failure of a turn, classified by Classify. ToError
 * later turns it into a code and message, using RefusalMessage to tell a 401 from a 403.
 */
using System.Net;
using ModelContextProtocol;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Names the two failures a tool call can hit when the MCP server is wired in: the server
/// refused the caller, or it could not be reached.
/// </summary>
public static class McpFailure
{
    /// <summary>
    /// Codes returned by Classify and carried as the Code of a tool error frame.
    /// </summary>
    public const string Unauthorized = "mcp-unauthorized";
    public const string Unreachable = "mcp-unreachable";

    /// <summary>
    /// The refusal a signed-in user reads when the MCP server turned its token away.
    /// </summary>
    public const string UnauthorizedMessage =
        "The MCP server rejected this Web Client's token. If the identity provider does not stamp the MCP audience onto the session token, set the MCP server scope on the AI settings page.";

    /// <summary>
    /// The refusal a reachable server gives a caller whose account it will not let in.
    /// </summary>
    /// <remarks>
    /// Kept apart from <see cref="UnauthorizedMessage"/> because the two want different fixes:
    /// that one is about the token, this one about the account the Web Client runs as.
    /// </remarks>
    public const string ForbiddenMessage =
        "The MCP server refused the account this Web Client runs as. Add that account (the Web Client's application pool identity) to Authentication:AllowedUsers in the MCP server's appsettings.json.";

    /// <summary>
    /// Decides which of the two a thrown exception is. An HTTP 401 or 403 anywhere in the cause
    /// chain is a refusal; <see cref="RefusalMessage"/> words the two refusals apart. Every other
    /// exception counts as the server being unreachable.
    /// </summary>
    public static string Classify(Exception ex)
    {
        // The whole chain is searched, so a 401 wrapped in an McpException or an
        // AggregateException still counts as a refusal; any other status, or none at all, falls to
        // unreachable.
        if (Chain(ex).Any(e => e is HttpRequestException
            { StatusCode: HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden }))
        {
            return Unauthorized;
        }

        return Unreachable;
    }

    /// <summary>
    /// The refusal message for a chain already known to be one (see <see cref="Classify"/>),
    /// worded for the status that actually came back.
    /// </summary>
    public static string RefusalMessage(Exception ex) =>
        Chain(ex).Any(e => e is HttpRequestException
            { StatusCode: HttpStatusCode.Forbidden })
            ? ForbiddenMessage
            : UnauthorizedMessage;

    /// <summary>
    /// Whether an exception is the transport failing rather than the tool's own handling of a
    /// good reply.
    /// </summary>
    public static bool IsTransport(Exception ex) =>
        Chain(ex).Any(e => e is HttpRequestException or IOException ||
            // McpException itself only: its subclasses are a different answer.
            e.GetType() == typeof(McpException));

    /// <summary>
    /// Yields the exception first, then each inner exception's whole chain when it is an
    /// AggregateException, then moves to InnerException. An AggregateException's InnerException is
    /// its first inner exception, so that one can be yielded twice; the Any checks that read this
    /// are unaffected by duplicates.
    /// </summary>
    internal static IEnumerable<Exception> Chain(Exception ex)
    {
        Exception? current = ex;
        while (current is not null)
        {
            yield return current;
            if (current is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions.SelectMany(Chain))
                {
                    yield return inner;
                }
            }

            current = current.InnerException;
        }
    }
}

/// <summary>
/// Holds the first transport failure a tool call sees while the turn is still running.
/// </summary>
public sealed class ToolFailureLog
{
    public string? Failure { get; private set; }

    public Exception? Exception { get; private set; }

    public void Record(Exception ex)
    {
        // Only the first transport failure is kept; later ones, and exceptions that are not the
        // transport's, leave the log as it is, and Exception is set whenever Failure is.
        if (Failure is null && McpFailure.IsTransport(ex))
        {
            Exception = ex;
            Failure = McpFailure.Classify(ex);
        }
    }

    /// <summary>
    /// The tool error frame for the recorded failure, with the message the operator can act
    /// on: the refusal message for a rejection, the exception's message for an outage.
    /// </summary>
    public (string Code, string Message)? ToError() =>
        Failure is null
            ? null
            : (Failure, Failure == McpFailure.Unauthorized
                ? McpFailure.RefusalMessage(Exception!)
                : $"The MCP server stopped answering: {Exception!.Message}");
}
