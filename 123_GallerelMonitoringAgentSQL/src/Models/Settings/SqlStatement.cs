/*
 * One configured SQL command. Validation requires its ApplicationId to match an Application and
 * ExecuteCommand to be non-blank. CommandType uses ADO.NET's Text, StoredProcedure or TableDirect
 * values.
 */
using System.Data;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System;

namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
  public class SqlStatement
  {
    public bool Enabled { get; set; }    
    public int ApplicationId { get; set; }
    public string ExecuteCommand { get; set; }
    public CommandType CommandType { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
  }
}
