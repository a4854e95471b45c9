/*
 * Adds no members: a PostgreSQL connection is a ConnectionBase with its own type.
 */
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
    public class PostgreSqlDatabase : ConnectionBase
    {
    }
}
