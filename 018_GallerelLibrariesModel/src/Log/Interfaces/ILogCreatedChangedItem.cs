namespace Gallerel.Libraries.Model.Log.Interfaces
{
    using System;

    /// <summary>
    /// Interface for log entities
    /// </summary>
    public interface ILogCreatedChangedItem : ILogCreatedItem
    {
        /// <summary>
        /// Changed log item datetime
        /// </summary>
        DateTimeOffset Changed { get; set; }

        /// <summary>
        /// Changed log item by user
        /// </summary>
        string ChangedBy { get; set; }
    }
}
