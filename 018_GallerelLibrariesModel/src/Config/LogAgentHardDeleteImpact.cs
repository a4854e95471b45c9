/*
 * Summarises what a hard delete would touch for one log agent. It holds identifying fields and a
 * reason, then counts of endpoints, log points, metrics, contracts, log views, metadata, article
 * links, status codes, categories and BizTalk configurations, plus the time of the last event.
 * Every count is a plain int that stays 0 unless set.
 */
using System;

namespace Gallerel.Libraries.Model.Config
{
    // ReSharper disable InconsistentNaming
    /// <summary>
    /// Projected impact of a hard-delete of a log agent: counts for the log-agent core plus related log views and transport contracts.
    /// </summary>
    [Serializable]
    public class LogAgentHardDeleteImpact
    {
        public int LogAgentId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Nullable here, unlike the long LogAgentValueId on LogAgent, so an impact row can carry
        /// no value id.
        /// </summary>
        public long? LogAgentValueId { get; set; }
        public bool IsDeleted { get; set; }
        public string Reason { get; set; }

        /// <summary>
        /// Aggregate count of Endpoints affected by the hard-delete for this log agent.
        /// </summary>
        public int EndPoints { get; set; }
        /// <summary>
        /// Endpoints belonging to this log agent that are themselves soft-deleted at impact-compute time.
        /// </summary>
        public int DeletedEndPoints { get; set; }
        public int LogPoints { get; set; }
        public int Metrics { get; set; }
        public int MetricValues { get; set; }

        /// <summary>
        /// Aggregate count of TransportContracts removed during the hard-delete.
        /// </summary>
        public int TransportContractsRemoved { get; set; }
        public int TransportContractsSurviving { get; set; }
        /// <summary>
        /// Aggregate count of Contracts removed during the hard-delete.
        /// </summary>
        public int ContractsRemoved { get; set; }
        public int LogViewsByLogAgent { get; set; }
        public int LogViewsByEndPoint { get; set; }
        public int CustomMetaData { get; set; }
        public int ArticleLinks { get; set; }
        public int LogStatusCodes { get; set; }
        public int Categories { get; set; }
        public int BizTalkConfigurations { get; set; }
        /// <summary>
        /// Time of the last event (UTC).
        /// </summary>
        public DateTime? LastEvent { get; set; }
    }
    // ReSharper restore InconsistentNaming
}
