/*
 * Moves log events toward storage. It checks that the active log database answers before building
 * an external log manager, cleans up and maps REST contract LogEvent objects into the library
 * Event model, and rewrites endpoint names and URIs through regex replace rules. It sends events
 * either to the database or to the Log API. Both send methods use the same retry scheme, with up
 * to four attempts and waits of 1, 4 and 9 seconds between them. When every attempt fails,
 * database sends end in a TransferException, while Log API sends return false with an error text.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Contracts.LogRestApi;

using System;
using System.Net;
using System.Threading;
using Logging = log4net;
using System.Text.RegularExpressions;

using Gallerel.LogAgent.PickupService.Models.Settings;
using Gallerel.LogAgent.PickupService.Models.Exceptions;

namespace Gallerel.LogAgent.PickupService.Helpers
{
    public static class GeneralHelper
    {
        /// <summary>
        /// Shared logger for the retry warnings and the replacement debug and info messages written
        /// by the methods here.
        /// </summary>
        private static readonly Logging.ILog log = Logging.LogManager.GetLogger("GeneralHelper");

        /// <summary>
        /// Checks that the active log database answers before building the manager, so a caller
        /// gets an exception at once instead of a manager that fails on first use. Both managers
        /// are built from the same connection string and user.
        /// </summary>
        internal static ExternalLogManager ConnectToDatabase(string currentUser, string configurationDatabaseConnectionString)
        {
            var ldm = new LogDatabasesManager(configurationDatabaseConnectionString, currentUser);

            if (!ldm.IsAvailable(ldm.SelectActiveLogDatabase()))
                throw new Exception("Could not connect to active Gallerel Logging database!");

            return new ExternalLogManager(configurationDatabaseConnectionString, currentUser);
        }

        /// <summary>
        /// A null insert id counts as a failure, just like an exception. With maxErrorCount 3 the
        /// loop makes up to four attempts. The fourth failure makes PrintOrThrowError throw, and
        /// the outer catch wraps that in a TransferException carrying the id.
        /// </summary>
        internal static bool LogEventToDatabaseWithRetry(this ExternalLogManager logManager, object id, LogEvent logEvent, Guid correlationId)
        {
            try
            {
                // Changes the caller's event in place, so an empty body or context reaches the
                // manager as null.
                SetBodyContextToNullIfEmpty(logEvent);

                var tryCount = 0;
                var maxErrorCount = 3;
                do
                {
                    tryCount++;
                    try
                    {
                        var appInsightsInsertId = logManager.Log(GetModelFromRestApiContract(logEvent), logEvent.Body, logEvent.Context, correlationId);

                        if (appInsightsInsertId.HasValue)
                        {
                            return true;
                        }

                        PrintOrThrowError(tryCount, maxErrorCount, null);
                    }
                    catch (Exception ex)
                    {
                        // Also receives the exception thrown by PrintOrThrowError after a null id
                        // on the final attempt. That case then throws again from here, with the
                        // first exception as its inner exception.
                        PrintOrThrowError(tryCount, maxErrorCount, ex);
                    }
                } while (tryCount <= maxErrorCount);

                return false;
            }
            catch (Exception ex)
            {
                throw new TransferException(string.Format("Failed to log the Log Event with ID {0} to the Database", id), ex);
            }
        }

        /// <summary>
        /// Below the limit it waits tryCount squared seconds (1, 4, 9) before the next attempt.
        /// Past the limit it throws and reports tryCount - 1 as the number of tries.
        /// </summary>
        private static void PrintOrThrowError(int tryCount, int maxErrorCount, Exception ex)
        {
            if (tryCount > maxErrorCount)
            {
                throw new Exception(string.Format("Failed to log the Log Event to Gallerel Log Database after {0} tries", tryCount - 1), ex);
            }

            var sleep = TimeSpan.FromSeconds(tryCount * tryCount);
            log.Warn(string.Format("Failed to log the Log Event to Gallerel Log Database try {0} of {1} tries, will wait {2}", tryCount - 1, maxErrorCount, sleep.ToReadableString()));
            Thread.Sleep(sleep);
        }

        /// <summary>
        /// Returns the same instance it changed, so calls can be chained. A zero-length body and a
        /// zero-count context become null; other values stay as they are.
        /// </summary>
        internal static LogEvent SetBodyContextToNullIfEmpty(this LogEvent logEvent)
        {
            if (logEvent.Body != null && logEvent.Body.Length == 0)
            {
                logEvent.Body = null;
            }

            if (logEvent.Context != null && logEvent.Context.Count == 0)
            {
                logEvent.Context = null;
            }

            return logEvent;
        }

        /// <summary>
        /// Applies every non-null rule in list order, each to the output of the previous one, so
        /// later rules see text that is already replaced. A null list leaves the event unchanged.
        /// Any exception, such as one from an invalid pattern, stops the remaining rules but keeps
        /// the replacements already made, and the same event is returned.
        /// </summary>
        internal static LogEvent ApplyReplaceRules(this LogEvent logEvent, System.Collections.Generic.List<ReplaceRule> replaceRules)
        {
            try
            {
                if (replaceRules != null)
                {
                    foreach (ReplaceRule replaceRule in replaceRules)
                    {
                        if (replaceRule != null)
                        {
                            // The rule's ReplaceName and ReplaceUri flags decide which of the two
                            // endpoint fields it may touch. A field is only written when the
                            // helper reports a change.
                            if (TryReplaceRealIdWithIdBrackets(replaceRule.ReplaceName, replaceRule, "End Point Name", logEvent.EndPointName, out var newEndpointName))
                                logEvent.EndPointName = newEndpointName;

                            if (TryReplaceRealIdWithIdBrackets(replaceRule.ReplaceUri, replaceRule, "End Point Uri", logEvent.EndPointUri, out var newEndpointUri))
                                logEvent.EndPointUri = newEndpointUri;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Log as a warning and continue
                log.Warn("Could not apply replacement rules on event", ex);
            }

            return logEvent;
        }

        /// <summary>
        /// Builds a new model Event and leaves the contract object as it is. Size is the body
        /// length, or null when there is no body. Blank log text becomes null, a missing service
        /// instance activity id becomes Guid.Empty, and ProcessingState is always Started.
        /// </summary>
        internal static Gallerel.Libraries.Model.Log.Event GetModelFromRestApiContract(this LogEvent e)
        {
            long? messageSize = null;
            if (e.Body != null)
                messageSize = e.Body.Length;

            var eventDirectionId = GetEventDirection(e.EventDirection);
            var logEvent = new Gallerel.Libraries.Model.Log.Event
            {
                LogDateTime = e.LogDateTime,
                AgentSourceId = e.LogAgentValueId,
                EndpointName = e.EndPointName,
                EndpointUri = e.EndPointUri,
                EndpointTypeId = (int)e.EndPointTypeId,
                EndpointDirection = (int)e.EndPointDirection,
                OriginalMessageTypeName = e.OriginalMessageTypeName,
                EventDirection = eventDirectionId,
                EventNumber = e.EventNumber,
                LogText = GetIfNullOrWhiteSpace(e.LogText),
                LogStatusId = (long)e.LogStatus,
                ServiceInstanceActivityId = e.ServiceInstanceActivityId ?? Guid.Empty,
                SequenceNo = e.SequenceNo,
                ProcessingMachineName = e.ProcessingMachineName,
                ProcessName = e.ProcessName,
                ProcessingModuleName = e.ProcessingModuleName,
                ProcessingModuleType = e.ProcessingModuleType,
                ApplicationInterchangeId = e.ApplicationInterchangeId,
                LocalInterchangeId = e.LocalInterchangeId,
                ProcessingTime = e.ProcessingTime,
                ProcessingState = ProcessingState.Started,
                Size = messageSize
            };

            return logEvent;
        }

        /// <summary>
        /// Casts by the underlying numeric value, so the two enums must keep matching values. Null
        /// stays null.
        /// </summary>
        private static EventDirection? GetEventDirection(LogEventEventDirection? inEventDirection)
        {
            EventDirection? response = null;
            if (inEventDirection.HasValue)
            {
                response = (EventDirection)inEventDirection.Value;
            }
            return response;
        }

        /// <summary>
        /// Returns the text only when it has non-whitespace content, otherwise null; for example "
        /// " gives null.
        /// </summary>
        private static string GetIfNullOrWhiteSpace(string inText)
        {
            string response = null;

            if (!string.IsNullOrWhiteSpace(inText))
            {
                response = inText;
            }

            return response;
        }

        /// <summary>
        /// Returns false with newValue empty when the rule is disabled, the value is blank or the
        /// pattern is blank. When Group1Value is set, only the first match is used and a single
        /// span is replaced by that literal. Otherwise every match has its named groups rewritten
        /// as {name}.
        /// </summary>
        internal static bool TryReplaceRealIdWithIdBrackets(bool enabled, ReplaceRule replaceRule, string type, string value, out string newValue)
        {
            newValue = string.Empty;

            if (!enabled || string.IsNullOrWhiteSpace(value) || string.IsNullOrWhiteSpace(replaceRule.Pattern))
                return false;

            if (!string.IsNullOrWhiteSpace(replaceRule.Group1Value))
            {
                // Simple replace using Regex
                Regex regex = new Regex(replaceRule.Pattern, RegexOptions.IgnoreCase);
                Match match = regex.Match(value);
                if (match.Success)
                {
                    // With no capture groups the whole match (group 0) is replaced, otherwise
                    // group 1. Example: pattern "orders/(\d+)" on "Orders/42/items" with
                    // Group1Value "{id}" matches without regard to case and gives
                    // "Orders/{id}/items".
                    int groupNumber = 0;
                    if (match.Groups.Count != 1)
                        groupNumber = 1;

                    // An empty group leaves nothing to replace, so the method falls through and
                    // returns false with newValue empty.
                    if (match.Groups[groupNumber].Length > 0)
                    {
                        // Replace Service Instance Id with Id Brackets Id

                        Group g1 = match.Groups[groupNumber];
                        newValue = value.Remove(g1.Index, g1.Length);
                        newValue = newValue.Insert(g1.Index, replaceRule.Group1Value);

                        log.Debug("Found " + type + " to replace, rule: " + replaceRule.Name + ", '" + value + "' replaced with '" + newValue + "'");

                        return true;
                    }
                }
            }
            else
            {
                // Advance Replace using RegEx to keep Regex Group names intact
                newValue = Regex.Replace(value, replaceRule.Pattern, delegate (Match match)
                {
                    string v = match.Value;
                    // Groups are handled from last to first, so edits to later spans do not shift
                    // the indexes of earlier ones. Indexes are made relative to the match text by
                    // subtracting match.Index. Example: pattern "/users/(?<userId>\d+)" on
                    // "/users/7/orders" gives "/users/{userId}/orders".
                    for (int i = match.Groups.Count - 1; i > 0; i--)
                    {
                        var group = match.Groups[i];
                        // Optional groups that took no part in this match are skipped.
                        if (!group.Success)
                            continue;
                        v = v.Remove(group.Index - match.Index, group.Length);
                        v = v.Insert(group.Index - match.Index, "{" + @group.Name + "}");
                    }
                    return v;
                }, RegexOptions.ExplicitCapture);

                log.Debug("Found " + type + " to replace, rule: " + replaceRule.Name + ", '" + value + "' replaced with '" + newValue + "'");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns value unchanged unless group 1 of the first match captured text. In that case it
        /// joins the text before group 1, Group1Value and the text after group 1. Example: pattern
        /// "id=(\d+)" on "a?id=5&amp;b=1" with Group1Value "{id}" gives "a?id={id}&amp;b=1". Unlike
        /// the Try variant, it logs at Info level and has no enabled or blank checks.
        /// </summary>
        internal static string ReplaceRealIdWithIdBrackets(ReplaceRule replace, string type, string value)
        {
            string newValue = value;
            // Simple replace using Regex
            Regex regex = new Regex(replace.Pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);
            Match match = regex.Match(value);
            if (match.Success && match.Groups[1].Length > 0)
            {
                // Replace Service Instance Id with Id Brackets Id
                String suffix = "";
                // The suffix is only taken when group 1 ends before the end of the string;
                // otherwise it stays empty.
                if (match.Groups[1].Index + match.Groups[1].Length < value.Length)
                {
                    // End of string not replaced
                    suffix = value.Substring(match.Groups[1].Index + match.Groups[1].Length);
                }
                newValue = value.Substring(0, match.Groups[1].Index);
                newValue = newValue + replace.Group1Value + suffix;

                log.Info("Found " + type + " to replace, rule: " + replace.Name + ", '" + value + "' replaced with '" + newValue + "'");
            }

            return newValue;
        }

        /// <summary>
        /// Returns true only when the API answers 200 OK and the parsed receipt status is Ok. HTTP
        /// errors and exceptions, including failures while parsing the receipt, are retried for up
        /// to four attempts with waits of 1, 4 and 9 seconds. After that it returns false, with
        /// errorText describing the last failure. Only exceptions that escape the retry handling
        /// itself become a TransferException.
        /// </summary>
        internal static bool LogEventToLogAPIWithRetry(this LogApiConnectionManager _logAPI, object id, LogEvent logEvent, out string errorText)
        {
            try
            {
                errorText = ""; // Will initialize variable inside try-catch statement.

                var tryCount = 0;
                var maxErrorCount = 3;

                do
                {
                    tryCount++;
                    try
                    {
                        ApiResponse apiResponse = _logAPI.LogEvent(logEvent);
                        if (apiResponse.StatusCode == HttpStatusCode.OK)
                        {
                            LogReceipt logReceipt = Newtonsoft.Json.JsonConvert.DeserializeObject<LogReceipt>(apiResponse.Body);
                            if (logReceipt.Status == LogReceiptStatus.Ok)
                            {
                                return true;
                            }
                            else
                            {
                                // A receipt with an error status is a definite answer. tryCount is
                                // pushed past the limit so the loop ends at once without waiting,
                                // and false is returned with the receipt's message.
                                tryCount = maxErrorCount + 1;
                                errorText = "Error in the response from the LogAPI, error: " + logReceipt.ErrorMessage;
                            }
                        }
                        else
                        {
                            errorText = RetryOrSetErrorMessage(errorText, tryCount, maxErrorCount, string.Format("Error: HTTP Error: {0}, Body: {1}", apiResponse.StatusCode, apiResponse.Body));
                        }
                    }
                    catch (Exception ex)
                    {
                        errorText = RetryOrSetErrorMessage(errorText, tryCount, maxErrorCount, string.Format("Exception:{0}", ex));
                    }
                } while (tryCount <= maxErrorCount);

                return false;
            }
            catch (Exception ex)
            {
                throw new TransferException(string.Format("Failed to log to the LogAPI for Log Event with ID {0}", id), ex);
            }
        }

        /// <summary>
        /// Before the last attempt it sleeps tryCount squared seconds and returns errorText
        /// unchanged. On the attempt beyond maxErrorCount it builds the final message from the
        /// given response and reports tryCount - 1 tries.
        /// </summary>
        private static string RetryOrSetErrorMessage(string errorText, int tryCount, int maxErrorCount, string erroResponse)
        {
            if (tryCount > maxErrorCount)
            {
                errorText = string.Format("Failed to POST to the LogAPI after {0} tries. {1}", tryCount - 1, erroResponse);
            }
            else
            {
                var sleep = TimeSpan.FromSeconds(tryCount * tryCount);
                log.Warn(string.Format("Failed to POST to the LogAPI, tried {0} of {1} tries, will wait {2}", tryCount - 1, maxErrorCount, sleep.ToReadableString()));
                Thread.Sleep(sleep);
            }
            return errorText;
        }

    }
}
