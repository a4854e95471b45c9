/*
 * Audit fields for a stored row: who created and last changed it, and when.
 */
using System;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Database.Base.Interfaces
{
    public interface IDbCreatedChangedItem
    {
        string CreatedBy { get; set; }
        DateTimeOffset Created { get; set; }
        string ChangedBy { get; set; }
        DateTimeOffset Changed { get; set; }
    }
}
