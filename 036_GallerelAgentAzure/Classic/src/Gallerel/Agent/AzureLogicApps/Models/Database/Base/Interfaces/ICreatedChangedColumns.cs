/*
 * Audit columns recording who created or changed a database row, and when.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.Database.Base.Interfaces
{
    using System;

    public interface ICreatedChangedColumns
    {
        string CreatedBy { get; set; }
        DateTimeOffset Created { get; set; }
        string ChangedBy { get; set; }
        DateTimeOffset Changed { get; set; }
    }
}
