namespace Gallerel.Libraries.Model.Log.Interfaces
{
    using System;

    /// <summary>
    /// Interface for log entities that implemenmts CreatedBy/Created
    /// </summary>
    public interface ILogCreatedItem : ILogItem
    {
        /// <summary>
        /// Created log item created by user
        /// </summary>
        string CreatedBy { get; set; }

        /// <summary>
        /// Created log item datetime
        /// </summary>
        DateTimeOffset Created { get; set; }

        /// <summary>
        /// Optimistic concurrency, MS SQL specific db timestamp for update check
        /// </summary>
        byte[] Timestamp { get; set; }
    }
}
