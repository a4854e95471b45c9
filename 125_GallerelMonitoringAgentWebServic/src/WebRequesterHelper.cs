/*
 * Static helpers that judge a monitored web service's latest response: they keep a running average
 * of response times, compare times against thresholds, and validate the HTTP status code, the
 * response time and the response body. The status-code and response-time validations return null
 * when there is nothing to report, or a Resource carrying a status and log text. Body validation
 * always returns a Resource. It sends each configured BodyEvaluation to a regex, XPath or JSONPath
 * test and folds the results from left to right with AND/OR operators. Each test reads
 * ExpectNoMatch to decide what counts as success.
 */
using System;
using System.Text;
using System.Linq;

using System.Text.RegularExpressions;
using System.Xml;
using log4net;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.WebServices.Models;

namespace Gallerel.MonitoringAgent.WebServices
{
    public static class WebRequesterHelper
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(WebRequesterHelper));

        /// <summary>
        /// Incremental mean: the old average is scaled back up to a total, the new sample is added,
        /// and the sum is divided by the new count using integer division, so fractions are
        /// truncated. Example: an average of 100 over 3 samples plus a new 200 gives (300 + 200) /
        /// 4 = 125. When the count is 0, the result is the new sample itself.
        /// </summary>
        public static long GetAverageResponseTime(long averageResponseTimeInMilliseconds, long responseTimeInMilliseconds, long numberOfResponseTimes) => ((averageResponseTimeInMilliseconds * numberOfResponseTimes) + responseTimeInMilliseconds) / (numberOfResponseTimes + 1);

        /// <summary>
        /// Strictly greater, so a response time equal to the maximum does not count as exceeded.
        /// </summary>
        public static bool IsExpectedResponseTimeExceeded(long responseTimeInMilliseconds, long maximumResponseTimeInMilliseconds) => responseTimeInMilliseconds > maximumResponseTimeInMilliseconds;

        public static Resource ValidateExpectedHttpStatusCodes(ServerData response, WebService webService)
        {
            Resource httpSourceResource = null;

            // Validation is skipped when no expected codes are configured or the list is empty. A
            // mismatch lists every expected code as name and number, for example "NotFound (404)".
            if (webService.Response.ExpectedHttpStatusCodes != null && webService.Response.ExpectedHttpStatusCodes.Count > 0 && !webService.Response.ExpectedHttpStatusCodes.Any(httpStatus => httpStatus.HttpStatusCode == response.HttpStatusCode))
                httpSourceResource = new Resource { StatusCode = ResourceStatusCode.Failed, LogText = string.Format("Last response HTTP status code: '{0} ({1})', expected: '{2}'.", response.HttpStatusCode, (int)response.HttpStatusCode, string.Join(", ", webService.Response.ExpectedHttpStatusCodes.Select(n => string.Format("{0} ({1})", n.HttpStatusCode, (int)n.HttpStatusCode)).ToArray())) };

            return httpSourceResource;
        }

        public static Resource ValidateResponseTime(WebService webService, long warningAverageResponseTime, long errorAverageResponseTime, long warningSamplesCount, long errorSamplesCount)
        {
            // Stays null when neither threshold applies, which tells the caller there is nothing
            // to report.
            Resource lastErrorResource = null;

            // A warning needs more samples than the configured count and an average above the
            // warning time. It is not raised while the resource is already Failed or Transient, so
            // an existing state is not downgraded or repeated.
            if (webService.Response.WarningTimeEnabled && warningSamplesCount > webService.Response.WarningSamplesCount && warningAverageResponseTime > webService.Response.WarningTime && warningAverageResponseTime > webService.Response.WarningTime && webService.Resource.StatusCode != ResourceStatusCode.Failed && webService.Resource.StatusCode != ResourceStatusCode.Transient)
            {
                lastErrorResource = new Resource { StatusCode = ResourceStatusCode.Transient, LogText = string.Format("The Response time is above the Warning threshold of {0} ms", webService.Response.WarningTime) };
            }

            // Runs after the warning check and writes the same variable, so when both thresholds
            // apply, the Failed result replaces the Transient one.
            if (webService.Response.ErrorTimeEnabled && errorSamplesCount > webService.Response.ErrorSamplesCount && errorAverageResponseTime > webService.Response.ErrorTime && webService.Resource.StatusCode != ResourceStatusCode.Failed)
            {
                lastErrorResource = new Resource { StatusCode = ResourceStatusCode.Failed, LogText = string.Format("The Response time is above the Error threshold of {0} ms", webService.Response.ErrorTime) };
            }

            return lastErrorResource;
        }

        public static Resource ValidateBodyEvaluation(ServerData response, WebService webService)
        {
            // Null until the first evaluation runs. With no evaluations configured, the method
            // returns OK with empty log text.
            bool? overallResult = null;
            StringBuilder stringBuilder = new StringBuilder();

            foreach (BodyEvaluation eval in webService.Response.BodyEvaluations)
            {
                var expressionTypeAsString = Enum.GetName(typeof(ExpressionType), eval.ExpressionType);

                try
                {
                    // Starts as true, so an ExpressionType not handled below counts as a pass.
                    bool testResult = true;

                    if (eval.ExpressionType == ExpressionType.RegExIsMatch)
                    {
                        testResult = TestRegExIsMatch(response.Result, eval);
                    }
                    else if (eval.ExpressionType == ExpressionType.RegEx)
                    {
                        testResult = TestRegEx(response.Result, eval);
                    }
                    else if (eval.ExpressionType == ExpressionType.XPath)
                    {
                        testResult = TestXpath(response.Result, eval);
                    }
                    else if (eval.ExpressionType == ExpressionType.JsonPath)
                    {
                        testResult = TestJsonPath(response.Result, eval);
                    }

                    // A failure message is recorded for every failing evaluation, even when a
                    // later OR makes the overall result pass. The messages are only used if the
                    // final result fails.
                    if (!testResult)
                    {
                        var expectedTextInLogMessage = string.Empty;

                        if (eval.ExpectNoMatch)
                        {
                            expectedTextInLogMessage = "matched a value, but no value was expected";
                        }
                        else
                        {
                            expectedTextInLogMessage = "does not match the expected value '" + eval.ExpectedResult + "'";
                        }

                        stringBuilder.AppendLine("Response body evaluation fails: " + expressionTypeAsString + ": '" + eval.Expression + "' " + expectedTextInLogMessage + ".");
                    }

                    // Left fold: the first result seeds the value and its operator is ignored.
                    // Each later evaluation's operator joins it to the running result. Example: A
                    // true, B false with AND, C true with OR gives (true && false) || true = true.
                    if (overallResult == null)
                    {
                        overallResult = testResult;
                    }
                    else
                    {
                        if (eval.LogicalOperator == LogicalOperator.AND)
                            overallResult = overallResult.Value && testResult;
                        else
                            overallResult = overallResult.Value || testResult;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as an invalid pattern or unparsable XML or JSON, ends
                    // the loop at once, and the remaining evaluations are not run.
                    _log.Error("There is a problem with the " + expressionTypeAsString + " expression '" + eval.Expression + "', web service: '" + webService.Name + "'", ex);

                    return new Resource { StatusCode = ResourceStatusCode.Failed, LogText = ex.Message };
                }
            }

            // OK when nothing was evaluated or the fold ends true. Otherwise the result is Failed
            // and its log text holds one line per failing evaluation.
            return new Resource { StatusCode = overallResult == null || (bool)overallResult ? ResourceStatusCode.OK : ResourceStatusCode.Failed, LogText = overallResult == null || (bool)overallResult ? string.Empty : stringBuilder.ToString() };
        }

        public static bool TestRegExIsMatch(string result, BodyEvaluation bodyEvaluation)
        {
            // Uses the default regex options, so matching is case-sensitive here, unlike
            // TestRegEx.
            bool regExMatch = Regex.IsMatch(result, bodyEvaluation.Expression);

            if (!bodyEvaluation.ExpectNoMatch)
            {
                // Test for Match.
                return regExMatch;
            }

            // Test for not Match.
            return !regExMatch;
        }

        public static bool TestJsonPath(string result, BodyEvaluation bodyEvaluation)
        {
            // JToken.Parse throws on text that is not JSON; ValidateBodyEvaluation catches this
            // and reports it as Failed.
            var jjj = JToken.Parse(result);

            var tokens = jjj.SelectTokens(bodyEvaluation.Expression);

            // Test for no match OK.
            if (bodyEvaluation.ExpectNoMatch && tokens.Count() == 0)
            {
                return true;
            }

            foreach (var token in tokens)
            {
                if (token != null)
                {
                    // For an array, only its object children are compared, using their JSON text;
                    // children of other types are ignored. An exception while comparing one child
                    // skips only that child.
                    if (token.Type == JTokenType.Array)
                    {
                        var children = token.Children();

                        foreach (var child in children)
                        {
                            try
                            {
                                if (child.Type == JTokenType.Object)
                                {
                                    if (child == null && bodyEvaluation.ExpectNoMatch)
                                    {
                                        return true;
                                    }

                                    if (child != null && Strings.Compare(string.Format("{0}", child), bodyEvaluation.ExpectedResult, true))
                                    {
                                        return true;
                                    }
                                }
                            }
                            catch
                            {
                                // Do nothing, just skipping...
                            }
                        }

                        // An array token is never compared as a scalar, even when none of its
                        // children matched.
                        continue;
                    }

                    // Converts the token to a plain value; a JSON null gives null, which satisfies
                    // ExpectNoMatch.
                    var value = token.ToObject<object>();

                    if (value == null && bodyEvaluation.ExpectNoMatch)
                    {
                        return true;
                    }

                    // The value is turned into a string with "{0}" formatting before it is passed
                    // to Strings.Compare with ExpectedResult.
                    if (value != null && Strings.Compare(string.Format("{0}", value), bodyEvaluation.ExpectedResult, true))
                    {
                        return true;
                    }
                }
            }

            // Reached when no selected token produced a passing comparison.
            return false;
        }

        public static bool TestXpath(string result, BodyEvaluation eval)
        {
            XmlDocument doc = new XmlDocument();
            XmlDocument docNameSpace = new XmlDocument();
            // The namespace manager is created empty from a separate document's name table, so no
            // prefixes are registered for the query.
            XmlNamespaceManager man = new XmlNamespaceManager(docNameSpace.NameTable);

            // LoadXml throws on malformed XML; the caller turns this into a Failed result.
            doc.LoadXml(result);

            var xPathResult = doc.SelectNodes(eval.Expression, man);

            // With ExpectNoMatch, any selected node makes the test fail, and no values are
            // compared.
            if (eval.ExpectNoMatch)
            {
                if (xPathResult == null || xPathResult.Count == 0)
                {
                    // No match found and none was expected OK.
                    return true;
                }
            }
            else
            {
                if (xPathResult != null)
                {
                    foreach (var node in xPathResult)
                    {
                        // Uses only the node's last child value; a node without children uses its
                        // own value.
                        var xmlNode = (XmlNode)node;
                        var value = xmlNode.LastChild != null ? xmlNode.LastChild.Value : xmlNode.Value;

                        if (Strings.Compare(value, eval.ExpectedResult, true))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public static bool TestRegEx(string result, BodyEvaluation eval)
        {
            // IgnorePatternWhitespace makes unescaped spaces and '#' comments in the pattern be
            // ignored. IgnoreCase applies to the match itself.
            var m = Regex.Matches(result, eval.Expression, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

            if (eval.ExpectNoMatch && m.Count == 0)
            {
                return true;
            }

            // Each whole match value is compared with ExpectedResult; capture groups are not
            // looked at.
            foreach (Match match in m)
            {
                if (Strings.Compare(eval.ExpectedResult, match.Value, true))
                {
                    return true;
                }
            }

            // Also returned when ExpectNoMatch is set and matches exist, unless one of them equals
            // ExpectedResult.
            return false;
        }
    }
}
