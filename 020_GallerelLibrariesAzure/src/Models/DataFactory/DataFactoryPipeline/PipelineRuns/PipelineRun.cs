/*
 * Binds the pipeline run listing exchange. PipelineRunsQuery carries a lastUpdated time window,
 * filters, ordering and an optional continuation token. PipelineRunsResponse carries the returned
 * PipelineRun entries under value together with a continuationToken. The OrderBy and Filters
 * namespaces hold order, operand and operator names as fixed strings for filling RunQueryOrderBy
 * and RunQueryFilter. A response token can be copied into the next query's ContinuationToken,
 * which shares the same JSON name.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns
{
    using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.Filters;
    using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.OrderBy;

    public class Parameters
    {
        /// <summary>
        /// Only the OutputBlobNameList parameter is bound; other run parameters in the JSON have no
        /// property here.
        /// </summary>
        [JsonProperty("OutputBlobNameList")]
        public string OutputBlobNameList { get; set; }
    }

    public class InvokedBy
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class RunDimension
    {
        [JsonProperty("JobId")]
        public string JobId { get; set; }
    }

    public class PipelineRun
    {
        /// <summary>
        /// Nullable, so a run with no reported duration stays null rather than 0.
        /// </summary>
        [JsonProperty("durationInMs")]
        public Nullable<Int32> DurationInMs { get; set; }

        [JsonProperty("invokedBy")]
        public InvokedBy InvokedBy { get; set; }

        /// <summary>
        /// Non-nullable, so a missing isLatest reads as false.
        /// </summary>
        [JsonProperty("isLatest")]
        public Boolean IsLatest { get; set; }

        [JsonProperty("lastUpdated")]
        public DateTime LastUpdated { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("parameters")]
        public Parameters Parameters { get; set; }

        [JsonProperty("pipelineName")]
        public string PipelineName { get; set; }

        [JsonProperty("runDimension")]
        public RunDimension RunDimension { get; set; }

        /// <summary>
        /// RunEnd is nullable while RunStart and LastUpdated are not. Only the end time can be
        /// absent without defaulting to DateTime.MinValue.
        /// </summary>
        [JsonProperty("runEnd")]
        public Nullable<DateTime> RunEnd { get; set; }

        [JsonProperty("runGroupId")]
        public string RunGroupId { get; set; }

        [JsonProperty("runId")]
        public string RunId { get; set; }

        [JsonProperty("runStart")]
        public DateTime RunStart { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }

    public class PipelineRunsResponse
    {
        /// <summary>
        /// Bound from the response's value array; stays null when that key is absent.
        /// </summary>
        [JsonProperty("value")]
        public List<PipelineRun> PipelineRun { get; set; }

        [JsonProperty("continuationToken")]
        public string ContinuationToken { get; set; }
    }

    public class PipelineRunsQuery
    {
        /// <summary>
        /// Both bounds are strings, so the caller formats the timestamps; nothing here converts a
        /// DateTime.
        /// </summary>
        [JsonProperty("lastUpdatedAfter")]
        public string LastUpdatedAfter { get; set; }

        [JsonProperty("lastUpdatedBefore")]
        public string LastUpdatedBefore { get; set; }

        [JsonProperty("filters")]
        public List<RunQueryFilter> Filters { get; set; }

        [JsonProperty("orderBy")]
        public List<RunQueryOrderBy> OrderBy { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore, a null token is left out of the serialized JSON entirely,
        /// so a first-page query sends no continuationToken key.
        /// </summary>
        [JsonProperty("continuationToken", NullValueHandling = NullValueHandling.Ignore)]
        public string ContinuationToken { get; set; }
    }
}

namespace Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.OrderBy
{
    /// <summary>
    /// Static class whose getters return fixed direction strings for RunQueryOrderBy.Order.
    /// </summary>
    public static class RunQueryOrder
    {
        public static string ASC { get { return "ASC"; } }
        public static string DESC { get { return "DESC"; } }
    }

    /// <summary>
    /// Has no JsonProperty attributes, so it serializes with the member names Order and OrderBy as
    /// written.
    /// </summary>
    public class RunQueryOrderBy
    {
        public string Order { get; set; }
        public string OrderBy { get; set; }
    }

    /// <summary>
    /// Not static, so RunQueryFilterOperandType can inherit it and expose these field names
    /// alongside its own.
    /// </summary>
    public class RunQueryOrderByField
    {
        public static string ACTIVITYNAME { get { return "ActivityName"; } }
        public static string ACTIVITYRUNEND { get { return "ActivityRunEnd"; } }
        public static string ACTIVITYRUNSTART { get { return "ActivityRunStart"; } }
        public static string PIPELINENAME { get { return "PipelineName"; } }
        public static string RUNEND { get { return "RunEnd"; } }
        public static string RUNSTART { get { return "RunStart"; } }
        public static string STATUS { get { return "Status"; } }
        public static string TRIGGERNAME { get { return "TriggerName"; } }
        public static string TRIGGERRUNTIMESTAMP { get { return "TriggerRunTimestamp"; } }
    }
}

namespace Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.Filters
{
    public class RunQueryFilter
    {
        [JsonProperty("operand")]
        public string Operand { get; set; }

        [JsonProperty("Operator")]
        public string Operator { get; set; }

        [JsonProperty("values")]
        public List<string> Values { get; set; }
    }

    /// <summary>
    /// C# lets a derived type name reach its base's static members.
    /// RunQueryFilterOperandType.PIPELINENAME and the other order-by names work here, alongside
    /// ACTIVITYTYPE, LATESTONLY and RUNGROUPID.
    /// </summary>
    public class RunQueryFilterOperandType : OrderBy.RunQueryOrderByField
    {
        public static string ACTIVITYTYPE { get { return "ActivityType"; } }
        public static string LATESTONLY { get { return "LatestOnly"; } }
        public static string RUNGROUPID { get { return "RunGroupId"; } }
    }

    /// <summary>
    /// Static holder of the comparison names used to fill RunQueryFilter.Operator; each getter
    /// returns the same fixed string on every call.
    /// </summary>
    public static class RunQueryFilterOperatorType
    {
        public static string EQUALS { get { return "Equals"; } }
        public static string IN { get { return "In"; } }
        public static string NOTEQUALS { get { return "NotEquals"; } }
        public static string NOTIN { get { return "NotIn"; } }
    }
}
