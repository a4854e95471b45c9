/*
 * Declares the private row type with settable properties that holds deep-page search results; of
 * its value-typed columns, only Kind is non-nullable.
 */
namespace Gallerel.Libraries.DAL.Log;

public partial class LogSearch : Base.DataAccess
{
    private sealed class DeepPageRow
    {
        public int Kind { get; set; }

        public int? LogDatabaseId { get; set; }

        public Guid? EventId { get; set; }

        public DateTimeOffset? LogDateTime { get; set; }

        public long? SequenceNo { get; set; }

        public string MessageTypeName { get; set; }

        public long? Before { get; set; }
    }
}
