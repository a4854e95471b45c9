/*
 * Base for the tables that hold one status row per appliance; each subclass gives only a table
 * name and its columns. Insert deletes the appliance's row, then inserts the new one in the same
 * batch, so at most one row per appliance is written this way. The column names double as
 * parameter and property names, so T must have a DataPowerId and a property for each column.
 */
using Dapper;
using Gallerel.MonitoringAgent.DataPower.Models.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.DataPower.DAL.Data
{
    /// <summary>
    /// One status row per appliance in one table: Insert replaces the appliance's row, Delete
    /// removes it.
    /// </summary>
    public abstract class StatusDataAccess<T> : DataAccessBase
    {
        private readonly string _table;
        private readonly string[] _columns;

        protected StatusDataAccess(string connectionString, string table, params string[] columns) : base(connectionString)
        {
            _table = table;
            _columns = columns;
        }

        /// <summary>
        /// Brackets let names that are SQL keywords be used: "Usage", "TotalMemory" gives "[Usage],
        /// [TotalMemory]".
        /// </summary>
        private string Columns => string.Join(", ", _columns.Select(c => $"[{c}]"));

        public void Insert(T status)
        {
            using (var connection = Open())
            {
                // With "Interval", "Load", "WorkList" the values read "@DataPowerId, @Interval,
                // @Load, @WorkList".
                connection.Execute(
                    $"DELETE FROM dbo.{_table} WHERE DataPowerId = @DataPowerId; " +
                    $"INSERT INTO dbo.{_table} (DataPowerId, {Columns}) VALUES (@DataPowerId, @{string.Join(", @", _columns)})",
                    status);
            }
        }

        public void Delete(Guid dataPowerId)
        {
            using (var connection = Open())
            {
                connection.Execute($"DELETE FROM dbo.{_table} WHERE DataPowerId = @dataPowerId", new { dataPowerId });
            }
        }

        public IEnumerable<T> SelectAll(Guid dataPowerId)
        {
            using (var connection = Open())
            {
                // Dapper buffers by default, so the rows are read before the connection is
                // disposed.
                return connection.Query<T>($"SELECT DataPowerId, {Columns} FROM dbo.{_table} WHERE DataPowerId = @dataPowerId", new { dataPowerId });
            }
        }
    }

    /// <summary>
    /// Saves the system usage status of an appliance in dbo.SystemUsage.
    /// </summary>
    public class SystemUsageDataAccess : StatusDataAccess<DpStatusSystemUsage>
    {
        public SystemUsageDataAccess(string connectionString)
            : base(connectionString, "SystemUsage", "Interval", "Load", "WorkList")
        {
        }
    }

    /// <summary>
    /// Saves the memory status in dbo.MemoryStatus, one column for each memory figure.
    /// </summary>
    public class MemoryStatusDataAccess : StatusDataAccess<DpStatusMemoryStatus>
    {
        public MemoryStatusDataAccess(string connectionString)
            : base(connectionString, "MemoryStatus", "Usage", "TotalMemory", "UsedMemory", "FreeMemory", "ReqMemory", "StatusHoldMemory", "ReservedMemory", "InstalledMemory")
        {
        }
    }

    /// <summary>
    /// Saves the free and total space of the encrypted, temporary and internal file systems in
    /// dbo.FilesystemStatus.
    /// </summary>
    public class FilesystemStatusDataAccess : StatusDataAccess<DpStatusFilesystemStatus>
    {
        public FilesystemStatusDataAccess(string connectionString)
            : base(connectionString, "FilesystemStatus", "FreeEncrypted", "TotalEncrypted", "FreeTemporary", "TotalTemporary", "FreeInternal", "TotalInternal")
        {
        }
    }
}
