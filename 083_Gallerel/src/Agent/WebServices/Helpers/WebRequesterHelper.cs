/*
 * Static helpers for a web-service monitor that keep a running average of response times and check
 * one response against its configured rules. Each check returns a Resource: status checks give an
 * Error or null, time checks give an Error, a Warning or null, and body checks give Ok or an
 * Error. Body evaluation sends each rule to a regex, XPath or JSON path tester, and these testers
 * share one case-insensitive comparison. The class also builds an anonymous view of a
 * configuration for a details or edit page, and turns protected-string JSON values into plain
 * text, with one path passing them to the legacy decryption.
 */
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json.Linq;
using Gallerel.Agent.WebServices.Models;
using Gallerel.Agent.WebServices.Services;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Agent.WebServices.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.WebServices.Helpers
{
    public static class WebRequesterHelper
    {
        /// <summary>
        /// Folds one new sample into a running mean without keeping the samples. For example, an
        /// average of 100 over 3 samples plus a new 200 gives (300 + 200) / 4 = 125. Integer
        /// division truncates any remainder.
        /// </summary>
        public static long GetAverageResponseTime(long averageResponseTimeInMilliseconds, long responseTimeInMilliseconds, long numberOfResponseTimes)
        {
            // With no earlier samples, the new sample becomes the average by itself, so the stored
            // average is ignored.
            if (numberOfResponseTimes == 0)
                return responseTimeInMilliseconds;

            return (averageResponseTimeInMilliseconds * numberOfResponseTimes + responseTimeInMilliseconds) / (numberOfResponseTimes + 1);
        }

        public static Resource ValidateExpectedHttpStatusCodes(ServerData response, WebServiceConfiguration webService)
        {
            Resource toReturn = null;

            // When no status codes are configured, the check is skipped and null is returned.
            if (webService.Response.ExpectedHttpStatusCodes != null && webService.Response.ExpectedHttpStatusCodes.Count > 0)
            {
                var httpStatusFound = webService.Response.ExpectedHttpStatusCodes.Any(httpStatus => httpStatus.HttpStatusCode == response.HttpStatusCode);
                // This list is built before the match is known, but only the failure message uses
                // it, in the form "Name (number)".
                var expectedHttpStatusCodes = string.Join(", ", webService.Response.ExpectedHttpStatusCodes.Select(n => $"{n.HttpStatusCode} ({(int)n.HttpStatusCode})").ToArray());

                if (!httpStatusFound)
                {
                    toReturn = new Resource { Name = string.Empty, StatusCode = ResourceStatusCodeDto.Error, LogText = $"Last response HTTP status code: '{response.HttpStatusCode} ({(int)response.HttpStatusCode})', expected: '{expectedHttpStatusCodes}'." };
                }
            }

            return toReturn;
        }

        public static Resource ValidateResponseTime(WebServiceConfiguration webService, long warningAverageResponseTime, long errorAverageResponseTime, long warningSamplesCount, long errorSamplesCount)
        {
            // Only one result is returned and the error branch is tested first. The sample count
            // must be strictly greater than the configured count.
            if (webService.Response.ErrorTimeEnabled && errorSamplesCount > webService.Response.ErrorSamplesCount && errorAverageResponseTime > webService.Response.ErrorTime)
            {
                // Warning and error use separate averages and sample counts. With
                // ErrorSamplesCount set to 5, an error needs at least 6 samples.
                return new Resource { Name = string.Empty, StatusCode = ResourceStatusCodeDto.Error, LogText = $"The Response time is above the Error threshold of {webService.Response.ErrorTime} ms" };
            }
            else if (webService.Response.WarningTimeEnabled && warningSamplesCount > webService.Response.WarningSamplesCount && warningAverageResponseTime > webService.Response.WarningTime)
            {
                return new Resource { Name = string.Empty, StatusCode = ResourceStatusCodeDto.Warning, LogText = $"The Response time is above the Warning threshold of {webService.Response.WarningTime} ms" };
            }

            return null;
        }

        public static Resource ValidateBodyEvaluation(ServerData response, WebServiceConfiguration webService)
        {
            // Stays null until the first rule is evaluated, so a configuration with no rules ends
            // as Ok.
            bool? resultEval = null;
            StringBuilder failedLog = new StringBuilder(); //Used for details information in the log text

            foreach (var bodyEval in webService.Response.BodyEvaluations)
            {
                try
                {
                    // An ExpressionType that matches none of the four names leaves this true, so
                    // that rule counts as passing.
                    var result = true;

                    if (bodyEval.ExpressionType == "RegExIsMatch")
                    {
                        // A null response body is tested as an empty string.
                        result = TestRegExIsMatch(response.Result ?? "", bodyEval);
                    }
                    else if (bodyEval.ExpressionType == "RegEx")
                    {
                        result = TestRegEx(response.Result ?? "", bodyEval);
                    }
                    else if (bodyEval.ExpressionType == "XPath")
                    {
                        result = TestXpath(response.Result ?? "", bodyEval);
                    }
                    else if (bodyEval.ExpressionType == "JsonPath")
                    {
                        result = TestJsonPath(response.Result ?? "", bodyEval);
                    }

                    if(!result)
                    {
                        string matchText = string.Empty;

                        // The message depends on ExpectNoMatch. A failing rule is logged even if a
                        // later OR makes the overall result pass, but the log is only returned
                        // when the overall result is false.
                        if (bodyEval.ExpectNoMatch)
                        {
                            matchText = "matched a value, but no value was expected";
                        }
                        else
                        {
                            matchText = "does not match the expected value '" + bodyEval.ExpectedResult + "'";
                        }

                        failedLog.AppendLine($"Response body evaluation fails: {bodyEval.ExpressionType}: '{bodyEval.Expression}' {matchText}.");
                    }

                    // Rules are combined left to right with no precedence, and each rule's
                    // operator joins it to the result so far. The first rule's operator is never
                    // used. For example, A false, B (OR) true, C (AND) false gives (false | true)
                    // & false = false.
                    if (resultEval == null)
                    {
                        resultEval = result;
                    }
                    else
                    {
                        if (bodyEval.LogicalOperator == Settings.LogicalOperator.And)
                        {
                            resultEval = resultEval & result;
                        }
                        else
                        {
                            resultEval = resultEval | result;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception, such as an invalid pattern or a body that cannot be parsed,
                    // stops the loop and returns Error with the exception message. The failures
                    // logged so far are dropped.
                    return new Resource { Name = string.Empty, StatusCode = ResourceStatusCodeDto.Error, LogText = ex.Message };
                }
            }

            var failedLogText = failedLog.ToString();

            // Ok with empty text when there were no rules or the combined result is true;
            // otherwise Error with every logged failure line.
            return new Resource { Name = string.Empty, StatusCode = !resultEval.HasValue || resultEval.Value ? ResourceStatusCodeDto.Ok : ResourceStatusCodeDto.Error, LogText = !resultEval.HasValue || resultEval.Value ? string.Empty : failedLogText };
        }

        public static bool TestRegExIsMatch(string result, BodyEvaluation bodyEvaluation)
        {
            // Unlike TestRegEx, this match is case-sensitive and ignores ExpectedResult; only the
            // presence of a match counts, inverted when ExpectNoMatch is set.
            var value = Regex.IsMatch(result, bodyEvaluation.Expression);

            if (bodyEvaluation.ExpectNoMatch)
            {
                return !value;
            }
            else
            {
                return value;
            }
        }

        public static bool TestJsonPath(string result, BodyEvaluation bodyEvaluation)
        {
            // Parse throws on a body that is not JSON, and ValidateBodyEvaluation reports that as
            // Error.
            var json = JToken.Parse(result);
            var eval = json.SelectTokens(bodyEvaluation.Expression);

            // With ExpectNoMatch, an empty selection passes. Otherwise the code goes on to compare
            // tokens, so a selected token that equals ExpectedResult, or a null value, also
            // returns true.
            if (bodyEvaluation.ExpectNoMatch)
            {
                if (eval.Count() == 0)
                    return true;
            }

            foreach (var ev in eval)
            {
                if (ev != null)
                {
                    // Inside an array, only elements of object type are compared; scalar elements
                    // are skipped, and an exception while comparing one element is swallowed.
                    if (ev.Type == JTokenType.Array)
                    {
                        var array = ev.Children();

                        foreach (var obj in array)
                        {
                            try
                            {
                                if (obj.Type == JTokenType.Object)
                                {
                                    if (bodyEvaluation.ExpectNoMatch && obj is null)
                                        return true;

                                    if (obj != null)
                                    {
                                        // An object's string form is its JSON text, so
                                        // ExpectedResult must equal that text, apart from case.
                                        if (StringCompare($"{obj}", bodyEvaluation.ExpectedResult))
                                            return true;
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        // A scalar is turned into its .NET value. JSON null becomes null, and a
                        // boolean true is rendered as "True", which still equals an expected
                        // "true" because the comparison ignores case.
                        var obj = ev.ToObject<object>();

                        if (bodyEvaluation.ExpectNoMatch && obj is null)
                            return true;

                        if (obj != null)
                        {
                            if (StringCompare($"{obj}", bodyEvaluation.ExpectedResult))
                                return true;
                        }
                    }
                }
            }

            // No selected token matched ExpectedResult.
            return false;
        }

        public static bool TestXpath(string result, BodyEvaluation eval)
        {
            var xmlDoc = new XmlDocument();
            // The namespace manager takes its name table from a separate empty document, and no
            // namespaces are added to it.
            var xManager = new XmlDocument();
            var nsmanager = new XmlNamespaceManager(xManager.NameTable);
            xmlDoc.LoadXml(result);
            // An expression that uses a namespace prefix is not resolved by this manager and
            // throws, which the caller reports as Error.
            var nodes = xmlDoc.SelectNodes(eval.Expression, nsmanager);

            if (eval.ExpectNoMatch)
            {
                // With ExpectNoMatch, only the node count matters and ExpectedResult is not used.
                return nodes == null || nodes.Count == 0;
            }
            else
            {
                if (nodes != null)
                {
                    foreach (XmlNode node in nodes)
                    {
                        // Compares the Value of each node's last child. For <status>OK</status>
                        // that is the text "OK". An element whose last child is itself an element
                        // has a null Value there, so it does not match.
                        if (node.LastChild != null && StringCompare(node.LastChild.Value, eval.ExpectedResult))
                            return true;
                    }
                }

                return false;
            }
        }

        public static bool TestRegEx(string result, BodyEvaluation eval)
        {
            // IgnorePatternWhitespace drops unescaped whitespace from the pattern, so a literal
            // space in Expression must be escaped.
            var matchCollections = Regex.Matches(result, eval.Expression, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

            // With ExpectNoMatch, having no matches passes. A match whose text equals
            // ExpectedResult also returns true below.
            if (eval.ExpectNoMatch && matchCollections.Count == 0)
                return true;

            foreach (Match match in matchCollections)
            {
                // Only the whole match text is compared, not capture groups.
                if (StringCompare(eval.ExpectedResult!, match.Value))
                    return true;
            }

            return false;
        }

        private static bool StringCompare(string str1, string str2)
        {
            // Ordinal comparison that ignores case; two nulls compare equal.
            return string.Equals(str1, str2, System.StringComparison.OrdinalIgnoreCase);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        public static object GetWebServiceDetails(int? applicationId, string resourceName, string applicationName, WebServiceConfiguration ws, string actionType)
        {
            var categoryType = CategoryTypeService.WebService.Name;
            // The exception message names the resource it was looking for.
            if (ws == null)
                throw new System.ArgumentException($"WebService '{resourceName}' not found");

            // These counts let each list item be flagged as Last, while Count in each item holds
            // its zero-based index.
            var qpCount = ws.Request.QueryParams?.Count ?? 0;
            var beCount = ws.Response.BodyEvaluations?.Count ?? 0;

            // Only the exact actionType "Edit" gives the edit page with ReadOnly false; any other
            // value, null included, gives a read-only Details page. Headers, QueryParams and
            // BodyEvaluations stay null when their source lists are null. Properties without an
            // explicit name take the name of the source member.
            var toReturn = new
            {
                ActionPage = actionType == "Edit" ? "Edit thresholds" : "Details",
                ActionType = actionType == "Edit" ? "Edit" : "Details",
                ws.Name,
                ApplicationName = applicationName,
                CategoryType = categoryType,
                ReadOnly = !(actionType == "Edit"),
                ws.Uri,
                Description = ws.Description ?? string.Empty,
                ws.PollingInterval,
                ws.Request.Timeout,
                ws.Request.AllowRetries,
                ws.Request.RetryCount,
                ws.Response.WarningTimeEnabled,
                ws.Response.WarningSamplesCount,
                ws.Response.WarningTime,
                ws.Response.ErrorTimeEnabled,
                ws.Response.ErrorSamplesCount,
                ws.Response.ErrorTime,
                ws.Request.HttpsEvaluateCertificate,
                ws.Request.HttpsCertificateWarningDays,
                ws.Request.HttpsCertificateErrorDays,
                // Authentication booleans
                ImpersonationAuth = ws.Request.Impersonation?.Enabled ?? false,
                BasicAuth = ws.Request.BasicAuthentication?.Enabled ?? false,
                OAuth2Auth = ws.Request.OAuth2Authentication?.Enabled ?? false,
                TokenUserNamePasswordAuth = ws.Request.TokenUserNamePasswordAuthentication?.Enabled ?? false,
                CertificateAuth = ws.Request.CertificateAuthentication?.Enabled ?? false,
                RequestUri = ws.Uri,
                ws.Request.Method,
                ws.Request.IsSoapRequest,
                Body = ws.Request.Body ?? string.Empty,
                ws.Request.HttpsForce,
                ws.Request.HttpsAllowInvalid,
                Headers = ws.Request.Headers?.Select((h, i) => new
                {
                    h.Name,
                    h.Value,
                    Count = i
                }),
                QueryParams = ws.Request.QueryParams?.Select((q, i) => new
                {
                    q.Name,
                    q.Value,
                    q.IsDateTime,
                    q.IsUTC,
                    q.TimeZoneId,
                    q.Format,
                    Count = i,
                    Last = (i == (qpCount - 1)) == true
                }),
                BodyEvaluations = ws.Response.BodyEvaluations?.Select((b, i) => new
                {
                    b.ExpressionType,
                    b.Expression,
                    ExpectedResult = b.ExpectedResult ?? string.Empty,
                    LogicalOperator = b.LogicalOperator == LogicalOperator.And ? "AND" : "OR",
                    Count = i,
                    Last = (i == (beCount - 1)) == true
                })
            };

            return toReturn;
        }

        /// <summary>
        /// Accepts either a bare JSON string or an object with a string "Protected" property. Null,
        /// whitespace-only text and any other JSON kind all give an empty Protected value.
        /// </summary>
        public static ProtectedString NormalizeProtectedString(JsonElement? el)
        {
            if (el == null) return new ProtectedString { Protected = string.Empty };
            var je = el.Value;
            if (je.ValueKind == JsonValueKind.String)
            {
                var str = je.GetString();
                return !string.IsNullOrWhiteSpace(str) ? new ProtectedString { Protected = str! } : new ProtectedString { Protected = string.Empty };
            }
            if (je.ValueKind == JsonValueKind.Object && je.TryGetProperty("Protected", out var prot) && prot.ValueKind == JsonValueKind.String)
            {
                var str = prot.GetString();
                return !string.IsNullOrWhiteSpace(str) ? new ProtectedString { Protected = str! } : new ProtectedString { Protected = string.Empty };
            }
            return new ProtectedString { Protected = string.Empty };
        }

        public static string ConvertLegacyProtectedString(JsonElement? protectedValue)
        {
            // Values in either JSON form are reduced to one string before decryption, and a null
            // result from decryption becomes an empty string.
            var normalized = NormalizeProtectedString(protectedValue).Protected;
            return UpdateSettingsSchema.DecryptOldString(normalized) ?? string.Empty;
        }
    }
}
