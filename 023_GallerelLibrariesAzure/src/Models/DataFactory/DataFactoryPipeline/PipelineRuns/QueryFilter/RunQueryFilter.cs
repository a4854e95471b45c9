/*
 * Gathers the string names that run queries use for filter operands, filter operators and sort
 * order. Each is a static property returning a fixed literal, and the holder classes carry no
 * state.
 */
namespace Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.QueryFilter   {
    /// <summary>
    /// Inheriting RunQueryOrderByField makes every sortable field name reachable through this class
    /// too, so RunQueryFilterOperandType.PIPELINENAME resolves alongside its own three operands.
    /// </summary>
    public class RunQueryFilterOperandType : RunQueryOrderByField
    {
        public static string ACTIVITYTYPE => "ActivityType";

        public static string LATESTONLY => "LatestOnly";

        public static string RUNGROUPID => "RunGroupId";
    }

    public static class RunQueryFilterOperatorType
    {
        public static string EQUALS => "Equals";

        public static string IN => "In";

        public static string NOTEQUALS => "NotEquals";

        public static string NOTIN => "NotIn";
    }

    public static class RunQueryOrder
    {
        public static string ASC => "ASC";

        public static string DESC => "DESC";
    }

    /// <summary>
    /// Pairs a direction from RunQueryOrder with a field from RunQueryOrderByField. With no
    /// JsonProperty attributes, the keys are written as "Order" and "OrderBy".
    /// </summary>
    public class RunQueryOrderBy
    {
        public string Order { get; set; }

        public string OrderBy { get; set; }
    }

    public class RunQueryOrderByField
    {
        public static string ACTIVITYNAME => "ActivityName";

        public static string ACTIVITYRUNEND => "ActivityRunEnd";

        public static string ACTIVITYRUNSTART => "ActivityRunStart";

        public static string PIPELINENAME => "PipelineName";

        public static string RUNEND => "RunEnd";

        public static string RUNSTART => "RunStart";

        public static string STATUS => "Status";

        public static string TRIGGERNAME => "TriggerName";

        public static string TRIGGERRUNTIMESTAMP => "TriggerRunTimestamp";
    }
}
