/*
 * Abstract base giving database models four settable audit columns: who created and who last
 * changed a record, and when.
 */
using System;
using Gallerel.Agent.AzureLogicApps.Models.Database.Base.Interfaces;

namespace Gallerel.Agent.AzureLogicApps.Models.Database.Base
{
    public abstract class CreatedChangedColumns : ICreatedChangedColumns
    {
        public string CreatedBy { get; set; }
        /// <summary>
        /// DateTimeOffset keeps the UTC offset alongside each timestamp.
        /// </summary>
        public DateTimeOffset Created { get; set; }
        public string ChangedBy { get; set; }
        public DateTimeOffset Changed { get; set; }
    }
}
