/*
 * Reads and writes the rows of dbo.DataPower, one per appliance, each keyed by a GUID and found by
 * name. Insert stores a new appliance with the firmware it reports and returns the row so the
 * caller gets its id; Update later rewrites that row by id. Each call opens and closes its own
 * connection.
 */
using Dapper;
using Gallerel.MonitoringAgent.DataPower.Models.Data;
using System;
using System.Linq;

namespace Gallerel.MonitoringAgent.DataPower.DAL.Data
{
    /// <summary>
    /// The appliances, by name, with their firmware and the time they last answered.
    /// </summary>
    public class DataPowerDataAccess : DataAccessBase
    {
        public DataPowerDataAccess(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// The appliance of that name, or null.
        /// </summary>
        public DbDataPower SelectByName(string name)
        {
            using (var connection = Open())
            {
                // FirstOrDefault returns null when no row has the name, and the first row read
                // when several have it.
                return connection.Query<DbDataPower>(
                    "SELECT DataPowerId, Name, Serial, Version, Build, BuildDate, LastConnected FROM dbo.DataPower WHERE Name = @name",
                    new { name }).FirstOrDefault();
            }
        }

        public DbDataPower Insert(DpStatusFirmwareVersion2 firmware, string name, DateTimeOffset lastConnected)
        {
            // The id is made here rather than by the database, so the returned object already
            // holds the key the row was stored under.
            var dataPower = new DbDataPower
            {
                DataPowerId = Guid.NewGuid(),
                Name = name,
                Serial = firmware.Serial,
                Version = firmware.Version,
                Build = firmware.Build,
                BuildDate = firmware.BuildDate,
                LastConnected = lastConnected
            };

            using (var connection = Open())
            {
                connection.Execute(
                    "INSERT INTO dbo.DataPower (DataPowerId, Name, Serial, Version, Build, BuildDate, LastConnected) VALUES (@DataPowerId, @Name, @Serial, @Version, @Build, @BuildDate, @LastConnected)",
                    dataPower);
            }

            return dataPower;
        }

        /// <summary>
        /// Stores the firmware read now and marks the appliance connected now.
        /// </summary>
        public void Update(Guid dataPowerId, DpStatusFirmwareVersion2 firmware, string name)
        {
            using (var connection = Open())
            {
                // The name is rewritten too, so a renamed appliance keeps its id. The anonymous
                // object names its members after the firmware properties, matching the @Serial,
                // @Version, @Build and @BuildDate parameters.
                connection.Execute(
                    "UPDATE dbo.DataPower SET Name = @name, Serial = @Serial, Version = @Version, Build = @Build, BuildDate = @BuildDate, LastConnected = SYSDATETIMEOFFSET() WHERE DataPowerId = @dataPowerId",
                    new { dataPowerId, name, firmware.Serial, firmware.Version, firmware.Build, firmware.BuildDate });
            }
        }
    }
}
