using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Types;

namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// Contains all the Log Audit information, representing an API call with endpoint, user, timestamp and more
    /// </summary>
    public class LogAudit : Gallerel.Libraries.Model.Log.Interfaces.LogCreatedItem
    {
        /// <summary>
        /// The ID of this log audit item.
        /// </summary>
        public System.Guid LogAuditId { get; set; }

        /// <summary>
        /// The operation type - CRUD operation - associcated to the HTTP method
        /// </summary>
        public string Operation { get; set; }

        /// <summary>
        /// The LogAuditLevel - converted into int. Translated proper log level.
        /// </summary>
        public int Level
        {
            // Level is the int form of LogAuditLevel, and both always read the same value.
            get { return (int)LogAuditLevel; }
            // Any integer is accepted, including ones with no defined LogAuditLevel member.
            set { LogAuditLevel = (LogAuditLevel)Enum.Parse(typeof(LogAuditLevel), value.ToString()); }
        }

        /// <summary>
        /// The audit log level.
        /// </summary>
		public Gallerel.Libraries.Model.Log.LogAuditLevel LogAuditLevel { get; set; }
        /// <summary>
        /// The unique identifier for the request.
        /// </summary>
        public System.Guid CorrelationId { get; set; }

        /// <summary>
        /// A persisted value of the result in a simple enum.
        /// </summary>
        public int Status
        {
            // Status is the int form of LogAuditStatus, and both always read the same value.
            get { return (int)LogAuditStatus; }
            // Any integer is accepted, including ones with no defined LogAuditStatus member.
            set { LogAuditStatus = (LogAuditStatus)Enum.Parse(typeof(LogAuditStatus), value.ToString()); }
        }

        /// <summary>
        /// Describes the status of the result.
        /// </summary>
		public Gallerel.Libraries.Model.Log.LogAuditStatus LogAuditStatus { get; set; }
        /// <summary>
        /// The source of the result, if any external system initiates this, the ip-address if any.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// The function being executed, containing controller and action names.
        /// </summary>
        public string Function { get; set; }

        /// <summary>
        /// The client source that initated the request.
        /// </summary>
        public string RequestSource { get; set; }

        /// <summary>
        /// A value for the total duration of this API result. duration equals executionTime + mapping time.
        /// </summary>
        public double Duration { get; set; }

        /// <summary>
        /// A unique ID for each and every API result.
        /// </summary>
        public long SequenceNumber { get; set; }

        /// <summary>
        /// The SHA256 hash using the previous hash + current for tampering detection.
        /// </summary>
        public byte[] Hash { get; set; }

        /// <summary>
        /// The item id is LogAuditId, not CorrelationId, which identifies the request.
        /// </summary>
        public override Guid? GetItemId()
        {
            return LogAuditId;
        }

        /// <summary>
        /// Identifies this item as a log audit among the log item kinds.
        /// </summary>
        public override Types.LogItemTypes GetLogItemType()
        {
            return LogItemTypes.LogAudit;
        }

        /// <summary>
        /// Leaves out LogAuditId, SequenceNumber and Hash. Null strings print as empty quotes.
        /// </summary>
        public override string ToString()
        {
            return $"Level='{Level}', Operation='{Operation ?? string.Empty}', CorrelationId='{CorrelationId}', Status='{Status}', Source='{Source ?? string.Empty}', Function='{Function ?? string.Empty}', RequestSource='{RequestSource ?? string.Empty}', Duration='{Duration} ms'";
        }
    }
}
