/*
 * Defines how a response is judged. It sets response-time warning and error thresholds, each with
 * an on/off switch and a sample count, a list of accepted HTTP status codes, and a list of body
 * checks.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.WebServices.Models
{
    public class Response
    {
        public bool WarningTimeEnabled { get; set; }
        public int WarningTime { get; set; }
        public int WarningSamplesCount { get; set; }

        public bool ErrorTimeEnabled { get; set; }
        public int ErrorTime { get; set; }
        public int ErrorSamplesCount { get; set; }

        public List<ExpectedHttpStatusCode> ExpectedHttpStatusCodes { get; set; }

        public List<BodyEvaluation> BodyEvaluations { get; set; }
    }

    /// <summary>
    /// One body check: an expression of a given ExpressionType with an ExpectedResult, an
    /// ExpectNoMatch switch that inverts it, and a LogicalOperator for combining it with other
    /// checks.
    /// </summary>
    public class BodyEvaluation
    {
        public ExpressionType ExpressionType { get; set; }
        
        public string Expression { get; set; }
        
        public string ExpectedResult { get; set; }
        
        public bool ExpectNoMatch { get; set; }
        
        public LogicalOperator LogicalOperator { get; set; }
    }
}
