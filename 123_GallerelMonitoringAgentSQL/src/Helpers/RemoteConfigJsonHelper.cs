using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Containers.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Libraries.Contracts.DataContracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace Gallerel.MonitoringAgent.SQL.Helpers
{
  public static class RemoteConfigJsonHelper
  {

    public static string GetSchema()
    {
      // Fill AutoFields container with a SQLStaticValues and a SchemaList.
      var container = new AutoFieldsContainer
      {
        values = new SqlStaticValues(),
        schema = new List<ISchema>()
      };

      var schemaTabs = new SchemaContainers(ContainerType.tab);
      schemaTabs.AddSchemaInContainer("tabSQL", "SQL Servers ({{$AutoField.this.Connections.length}})", GetSqlConnections());
      schemaTabs.AddSchemaInContainer("tabAzureSQLDatabases", "Azure SQL Databases ({{$AutoField.this.AzureSqlDatabases.length}})", GetAzureSQLDatabases());
      schemaTabs.AddSchemaInContainer("tabPostgreSQLDatabases", "PostgreSQL Databases ({{$AutoField.this.PostgreSqlDatabases.length}})", GetPostgreSQLDatabases());
      schemaTabs.AddSchemaInContainer("tabApplication", "Applications ({{$AutoField.this.Applications.length}})", RepeatApplications());
      schemaTabs.AddSchemaInContainer("tabSettings", "<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Disabled\"></i></span> Settings", GetSettings());

      container.AddSchema(schemaTabs);

      return JsonConvert.SerializeObject(container);
    }

    public static string Random(this string chars, int length = 8)
    {
      var builder = new StringBuilder();
      var random = new Random();
      for (var i = 0; i < length; i++)
      {
        builder.Append(chars[random.Next(chars.Length)]);
      }
      return builder.ToString();
    }

    private static ISchema GetSqlConnections()
    {

      var schemaRepeatTemplateConfig = new Gallerel.MonitoringAgent.SQL.Models.Settings.Connection
      {
        Enabled = true,
        Name = string.Empty,
        Description = string.Empty,
        ApplicationId = 0,
        ConnectionString = @"Server=localhost;Database=MSDB;Trusted_Connection=True;Connection Timeout=5",
        Backup = new Models.Settings.Backup
        {
          Enabled = true,
          ApplicationId = -1,
          Description = string.Empty,
          WarningTimeSpan = new TimeSpan(1, 0, 10, 0).ToString(),
          ErrorTimeSpan = new TimeSpan(2, 0, 10, 0).ToString(),
        },
        Job = new Models.Settings.Job
        {
          Enabled = true,
          ApplicationId = 0,
          DurationWarning = 0,
          DurationError = 0,
          WarningTimeSpan = new TimeSpan(1, 0, 10, 0).ToString(),
          ErrorTimeSpan = new TimeSpan(2, 0, 10, 0).ToString(),
          UseCustomSqlStatementForConnection = false
        },
        SSIS = new Models.Settings.SSIS
        {
          Enabled = false,
          DurationWarning = 0,
          DurationError = 0,
          WarningTimeSpan = new TimeSpan(1, 0, 10, 0).ToString(),
          ErrorTimeSpan = new TimeSpan(2, 0, 10, 0).ToString(),
        },
        SizeCheck = new Models.Settings.SizeCheck
        {
          Enabled = true,
          ApplicationId = 0,
          WarningSizeMB = 2000,
          ErrorSizeMB = 4000,
          TransactionLogWarningSizeMB = 1000,
          TransactionLogErrorSizeMB = 2000,
        }
      };

      var schemaSqlServer = new SchemaRepeat("Connections", "SQL Server configurations", "List of SQL Server instances to monitor", RepeatSQLConnectionsSchema(), schemaRepeatTemplateConfig);

      return schemaSqlServer;
    }

    private static List<ISchema> RepeatSQLConnectionsSchema()
    {
      var schema = new List<ISchema>();

      schema.Add(new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, this SQL Server instance configuration will be monitored"));
      schema.Add(new SchemaInputAttrMsgs("Name", FieldType.text, "Configuration name", "Unique name for this connection (configuration).",
        new AttributeRequired { Required = true },
        new MessageRequired { Required = "Connection name is required" }));
      schema.Add(new SchemaInput("Description", FieldType.text, "Description", "Logical short description for this configuration."));
      schema.Add(new SchemaInputAttrMsgs("ConnectionString", FieldType.text, "Connection String", "The connection string used by the SQL monitor Agent for this named connection.",
        new AttributeRequired { Required = true },
        new MessageRequired { Required = "Connection string is required" }));
      schema.Add(new SchemaInputAttrMsgs("ApplicationId", FieldType.number, "Application Id", "The application id for all Resources part of this connection.",
        new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 1 },
        new MessageRequired { Required = "Application Id is required." }));

      // Configuration container
      var schemaContainers = new SchemaContainers(ContainerType.tab);
      schemaContainers.AddSchemaInContainer("tabBackups", "<span ng-show=\"!$AutoField.this.Connections[$index].Backup.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Backups ({{$AutoField.this.Connections[$index].Backup.SpecificBackups.length}})", GetBackup());
      schemaContainers.AddSchemaInContainer("tabJobs", "<span ng-show=\"!$AutoField.this.Connections[$index].Job.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Jobs ({{$AutoField.this.Connections[$index].Job.SpecificJobs.length}})", GetJob());
      schemaContainers.AddSchemaInContainer("tabSizeChecks", "<span ng-show=\"!$AutoField.this.Connections[$index].SizeCheck.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Size checks ({{$AutoField.this.Connections[$index].SizeCheck.SpecificSizeChecks.length}})", GetSizeCheck());
      schemaContainers.AddSchemaInContainer("tabSSIS", "<span ng-show=\"!$AutoField.this.Connections[$index].SSIS.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> SSIS ({{$AutoField.this.Connections[$index].SSIS.SSISProjects.length}})", GetSSIS());
      schemaContainers.AddSchemaInContainer("tabSqlStatements", "SQL statements ({{$AutoField.this.Connections[$index].SqlStatements.length}})", GetSqlStatements());


      schema.Add(schemaContainers);


      var schemaSqlServerContainers = new SchemaContainers(ContainerType.accordion);
      schemaSqlServerContainers.AddSchemaInContainer("accordionServer", "<span ng-show=\"!$AutoField.this.Connections[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> SQL Server: {{$AutoField.this.Connections[$index].Name}}", schema);

      var schemaList = new List<ISchema>
      {
        schemaSqlServerContainers
      };

      return schemaList;
    }

    private static List<ISchema> GetSizeCheck()
    {
      var schema = new List<ISchema>();

      schema.Add(new SchemaInputAttrMsgs("SizeCheck.Enabled", FieldType.checkbox, "Enable feature Monitoring database Size Check", "Enabled when checked", null, null));
      schema.Add(new SchemaInputAttrMsgs("SizeCheck.WarningSizeMB", FieldType.number, "Warning size (MB)", "The maximum allowed size of the database before evaluating it as being in the 'Warning' state",
        new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 0 },
        new MessageRequired { Required = "Warning Size in Megabyte" }));
      schema.Add(new SchemaInputAttrMsgs("SizeCheck.ErrorSizeMB", FieldType.number, "Error size (MB)", "The maximum allowed size of the database before evaluating it as being in the 'Error' state",
        new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 0 },
        new MessageRequired { Required = "Error Size in Megabyte" }));
      schema.Add(new SchemaInputAttrMsgs("SizeCheck.TransactionLogWarningSizeMB", FieldType.number, "Warning Size for Transaction Log in Megabyte", "The size of the transaction log to trigger Warning alert",
        new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 0 },
        new MessageRequired { Required = "Warning Size for Transaction Log in Megabyte" }));
      schema.Add(new SchemaInputAttrMsgs("SizeCheck.TransactionLogErrorSizeMB", FieldType.number, "Error Size for Transaction Log in Megabyte", "The size of the transaction log to trigger Error alert",
        new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 0 },
        new MessageRequired { Required = "Error Size for Transaction Log in Megabyte" }));

      var schemaSpecificSizeCheck = new SchemaRepeat("SizeCheck.SpecificSizeChecks", "Specific size check configurations", "", RepeatSpecificSizeChecksSchema(), new Gallerel.MonitoringAgent.SQL.Models.Settings.SpecificSizeCheck
      {
        ApplicationId = 1,
        DatabaseName = string.Empty,
        Description = string.Empty,
        ErrorSizeMB = 0,
        WarningSizeMB = 0,
        TransactionLogErrorSizeMB = 0,
        TransactionLogWarningSizeMB = 0
      });

      schema.Add(schemaSpecificSizeCheck);

      return schema;
    }

    private static List<ISchema> RepeatSpecificSizeChecksSchema()
    {

      var schema = new List<ISchema>();

      schema.AddApplicationIdSchema();

      schema.Add(new SchemaInputAttrMsgs("DatabaseName", FieldType.text, "Database Name", "The name of the specific database", new AttributeRequired { Required = true }, new MessageRequired { Required = "Database Name is required" }));
      schema.Add(new SchemaInputAttrMsgs("WarningSizeMB", FieldType.number, "Warning Size in Megabyte", "The size of the database to trigger Warning alert",
        new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 0 },
        new MessageRequired { Required = "Warning Size in Megabyte" }));
      schema.Add(new SchemaInputAttrMsgs("ErrorSizeMB", FieldType.number, "Error Size in Megabyte", "The size of the database to trigger Error alert",
        new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 0 },
        new MessageRequired { Required = "Error Size in Megabyte" }));
      schema.Add(new SchemaInputAttrMsgs("TransactionLogWarningSizeMB", FieldType.number, "Warning Size for Transaction Log in Megabyte", "The size of the transaction log to trigger Warning alert",
        new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 0 },
        new MessageRequired { Required = "Warning Size for Transaction Log in Megabyte" }));
      schema.Add(new SchemaInputAttrMsgs("TransactionLogErrorSizeMB", FieldType.number, "Error Size for Transaction Log in Megabyte", "The size of the transaction log to trigger Error alert",
        new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 0 },
        new MessageRequired { Required = "Error Size for Transaction Log in Megabyte" }));
      schema.Add(new SchemaInput("Description", FieldType.text, "Description", "User friendly description for resource"));

      var schemaContainers = new SchemaContainers(ContainerType.accordion);
      schemaContainers.AddSchemaInContainer("accordionsSpecificSizeChecks", "Size Check: {{$AutoField.this.Connections[$parent.$index].SizeCheck.SpecificSizeChecks[$index].DatabaseName}}", schema);

      var schemaList = new List<ISchema>();
      schemaList.Add(schemaContainers);

      return schemaList;
    }

    private static ISchema GetSqlStatements()
    {

      var schemaSqlStatement = new SchemaRepeat("SqlStatements", "SQL statement configurations", "", RepeatSqlStatementsSchema(), new Gallerel.MonitoringAgent.SQL.Models.Settings.SqlStatement
      {
        Enabled = true,
        ApplicationId = 1,
        Description = string.Empty,
        CommandType = System.Data.CommandType.Text,
        DisplayName = string.Empty,
        ExecuteCommand = "\r\n\r\n\r\n"
      });

      return schemaSqlStatement;
    }

    private static List<ISchema> RepeatSqlStatementsSchema()
    {

      var schema = new List<ISchema>();

      schema.AddApplicationIdSchema();

      schema.Add(new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, this SQL Statement is monitored"));
      schema.Add(new SchemaInputAttrMsgs("DisplayName", FieldType.text, "Display Name", "The user friendly name of this resource as provided to end users within Monitor Views", new AttributeRequired { Required = true }, new MessageRequired { Required = "Display Name is required" }));
      schema.Add(new SchemaSelect("CommandType", "Command Type", "The type of SQL command", "(key*1) as value for (key,value) in $AutoField.values.ExecuteCommands"));
      schema.Add(new SchemaCodemirror("ExecuteCommand", "Execute Command", "The SQL command(s) to execute", "sql"));
      schema.Add(new SchemaInput("Description", FieldType.text, "Description", "User friendly description for SQL Statement resource"));

      var schemaContainers = new SchemaContainers(ContainerType.accordion);
      schemaContainers.AddSchemaInContainer("accordionsSqlStatements", "<span ng-show=\"!$AutoField.this.Connections[$parent.$index].SqlStatements[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> SQL statement: {{$AutoField.this.Connections[$parent.$index].SqlStatements[$index].DisplayName}}", schema);

      var schemaList = new List<ISchema>();
      schemaList.Add(schemaContainers);

      return schemaList;
    }

    private static List<ISchema> GetJob()
    {
      var schema = new List<ISchema>
      {
        new SchemaInputAttrMsgs("Job.Enabled", FieldType.checkbox, "Enable monitoring of SQL jobs", "Enabled when checked", null, null),
        new SchemaInputAttrMsgs("Job.WarningTimeSpan", FieldType.text, "Warning Time Span", "The longest allowed timespan for last run (days.hours:minutes:seconds e.g 7.12:30:59)", new AttributeRequired { Required = true }, new MessageRequired { Required = "Warning Time Span" }),
        new SchemaInputAttrMsgs("Job.ErrorTimeSpan", FieldType.text, "Error Time Span", "The longest allowed timespan for last run (days.hours:minutes:seconds e.g 7.12:30:59)", new AttributeRequired { Required = true }, new MessageRequired { Required = "Error Time Span" }),
        new SchemaInputAttrMsgs("Job.DurationWarning", FieldType.number, "Duration Warning", "he longest allowed duration for SQL job in seconds (set value -1 to disable this check)", new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = -1 }, new MessageRequired { Required = "Duration Warning" }),
        new SchemaInputAttrMsgs("Job.DurationError", FieldType.number, "Duration Error", "he longest allowed duration for SQL job in seconds (set value -1 to disable this check)", new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = -1 }, new MessageRequired { Required = "Duration Error" }),
        new SchemaInput("Job.Description", FieldType.text, "Description", "User friendly description for resource"),
      };

      var schemaSpecificJob = new SchemaRepeat("Job.SpecificJobs", "Specific Jobs", "", RepeatSpecificJobsSchema(), new Gallerel.MonitoringAgent.SQL.Models.Settings.SpecificJob
      {
        ApplicationId = 1,
        Description = string.Empty,
        ErrorTimeSpan = "0.00:01:00",
        WarningTimeSpan = "0.00:00:30",
        DurationError = -1,
        DurationWarning = -1,
        ExpectedState = true,
        JobName = string.Empty
      });

      schema.Add(schemaSpecificJob);

      return schema;
    }

    private static List<ISchema> RepeatSpecificJobsSchema()
    {

      var schema = new List<ISchema>();

      schema.AddApplicationIdSchema();

      schema.Add(new SchemaInputAttrMsgs("JobName", FieldType.text, "Job Name", "The name of the specific job.", new AttributeRequired { Required = true }, new MessageRequired { Required = "Job Name is required" }));
      schema.Add(new SchemaInput("ExpectedState", FieldType.checkbox, "Expected State Enabled", "Checked if the SQL job is expected to be enabled, otherwise disabled"));
      schema.Add(new SchemaInputAttrMsgs("NumberOfAllowedFails", FieldType.number, "Fails allowed", "The maximum number of consecutive fails", new AttrShowRequiredMaxMinOnCheckbox("ExpectedState", 100, -1), new MessageRequired { Required = "Fails allowed" }));
      schema.Add(new SchemaInputAttrMsgs("WarningTimeSpan", FieldType.text, "Warning Time Span", "The longest allowed timespan for last run (days.hours:minutes:seconds)", new AttrShowRequiredOnCheckbox("ExpectedState"), new MessageRequired { Required = "Warning Time Span" }));
      schema.Add(new SchemaInputAttrMsgs("ErrorTimeSpan", FieldType.text, "Error Time Span", "The longest allowed timespan for last run (days.hours:minutes:seconds)", new AttrShowRequiredOnCheckbox("ExpectedState"), new MessageRequired { Required = "Error Time Span" }));
      schema.Add(new SchemaInputAttrMsgs("DurationWarning", FieldType.number, "Duration Warning", "The longest allowed duration for SQL job in seconds (set value -1 to disable this check)", new AttrShowRequiredMaxMinOnCheckbox("ExpectedState", Int32.MaxValue, -1), new MessageRequired { Required = "Duration Warning" }));
      schema.Add(new SchemaInputAttrMsgs("DurationError", FieldType.number, "Duration Error", "The longest allowed duration for SQL job in seconds (set value -1 to disable this check)", new AttrShowRequiredMaxMinOnCheckbox("ExpectedState", Int32.MaxValue, -1), new MessageRequired { Required = "Duration Error" }));
      schema.Add(new SchemaInput("Description", FieldType.text, "Description", "User friendly description for resource"));

      var schemaContainers = new SchemaContainers(ContainerType.accordion);
      schemaContainers.AddSchemaInContainer("accordionsSpecificJobs", "Job: {{$AutoField.this.Connections[$parent.$index].Job.SpecificJobs[$index].JobName}}", schema);

      var schemaList = new List<ISchema>
      {
        schemaContainers
      };

      return schemaList;
    }

    private static List<ISchema> GetSSIS()
    {
      var schema = new List<ISchema>();

      schema.Add(new SchemaInputAttrMsgs("SSIS.Enabled", FieldType.checkbox, "Enable monitoring of the SSIS Packages feature", "Enabled when checked", null, null));

      schema.Add(new SchemaInput("SSIS.Description", FieldType.text, "Description", "User friendly description for resource"));

      var schemaRepeatSSIS = new SchemaRepeat("SSIS.SSISProjects", "Specific Projects ({{$AutoField.this.Connections[$index].SSIS.SSISProjects.length}})", "", RepeatSSISProjectSchema(), new Gallerel.MonitoringAgent.SQL.Models.Settings.SSISProject
      {
        ClearDateTime = string.Empty,
        Description = string.Empty,
        ErrorTimeSpan = "0.00:01:00",
        WarningTimeSpan = "0.00:00:30",
        DurationError = -1,
        DurationWarning = -1,
      });

      schema.Add(schemaRepeatSSIS);

      return schema;
    }

    private static List<ISchema> RepeatSSISProjectSchema()
    {
      var schemaContainerTabs = new SchemaContainers(ContainerType.tab);
      var schemTabView = new List<ISchema>();

      schemTabView.Add(new SchemaInputAttrMsgs("Enabled", FieldType.checkbox, "Enable monitoring of specific SSIS Project", "Enabled when checked", null, null));
      schemTabView.Add(new SchemaInputAttrMsgs("FolderName", FieldType.text, "SSIS Folder Name", "The name of the Specific SSIS Folder.", new AttributeRequired { Required = true }, new MessageRequired { Required = "SSIS Folder Name is required" }));
      schemTabView.Add(new SchemaInputAttrMsgs("ProjectName", FieldType.text, "SSIS Project Name", "The name of the specific SSIS Project.", new AttributeRequired { Required = true }, new MessageRequired { Required = "SSIS Project Name is required" }));
      schemTabView.Add(new SchemaInput("Description", FieldType.text, "Description", "User friendly description for resource"));
      schemTabView.Add(new SchemaInput("ClearDateTime", FieldType.text, "Clear Date Time", "Clear/Ignore all warning(s) and errors(s) that occurred before this time, events with an older date time will not be evaluated/displayed"));

      schemaContainerTabs.AddSchemaInContainer("tabView", "Configuration", schemTabView);

      var schemaRepeatInterval = new SchemaRepeat("TimeConfiguration.Intervals", "Partial Intervals", "Partial Intervals", RepeatPartialIntervalsSchema(), new Gallerel.MonitoringAgent.SQL.Models.Settings.PartialInterval
      {
        // Initial configuration
        Warning = new Gallerel.MonitoringAgent.SQL.Models.Settings.MinMax() { Min = -1, Max = -1, LogText = string.Empty },
        Error = new Gallerel.MonitoringAgent.SQL.Models.Settings.MinMax() { Min = -1, Max = -1, LogText = string.Empty },
        Start = new Models.Settings.DayTime() { DayOfWeek = DayOfWeek.Monday, Time = "00:00:00" },
        End = new Models.Settings.DayTime() { DayOfWeek = DayOfWeek.Monday, Time = "23:59:59" },
        DaysOfWeek = new Models.Settings.DaysOfWeek()
      });

      schemaContainerTabs.AddSchemaInContainer("tabPartialIntervals", "Partial Intervals", schemaRepeatInterval);

      var schemaContainerRepeat = new SchemaContainers(ContainerType.accordion);
      schemaContainerRepeat.AddSchemaInContainer("accordionsSSISProject", "<span ng-show=\"!$AutoField.this.Connections[$parent.$index].SSIS.SSISProjects[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Project: {{$AutoField.this.Connections[$parent.$index].SSIS.SSISProjects[$index].FolderName}}/{{$AutoField.this.Connections[$parent.$index].SSIS.SSISProjects[$index].ProjectName}}", schemaContainerTabs);

      var schemaListSSISProjects = new List<ISchema>
      {
        schemaContainerRepeat
      };

      return schemaListSSISProjects;
    }

    private static List<ISchema> RepeatPartialIntervalsSchema()
    {

      var schema = new List<ISchema>();

      var schemaContainers = new SchemaContainers(ContainerType.accordion);

      schema.Add(new SchemaInputAttrMsgs("Enabled", FieldType.checkbox, "Enable partial interval for evaluation of the SSIS Project", "Enabled when checked", null, null));
      schema.Add(new SchemaInputAttrMsgs("DisplayName", FieldType.text, "Display Name", "Display Name for the partial interval", new AttributeRequired { Required = true }, new MessageRequired { Required = "Display name is required" }));
      schema.Add(new SchemaSelect("Type", "Partial interval type", "Choose the type of evaluation for this partial interval", "(key*1) as value for (key,value) in $AutoField.values.PartialIntervalType"));
      schema.Add(new SchemaInputAttrMsgs("FloatingTimeSpan", FieldType.text, "Floating interval (timespan)", "Determines how far back in time to perform the evaluation. Format (hours:minutes:seconds e.g 1:13:37)", new AttributeIfOnSelect("Type", "1", "2"), new MessageRequired { Required = "Security Name is required" }));

      var schemaContainersCheckbox = new SchemaContainers(ContainerType.accordion);

      var requiredCheckboxes = new List<ISchema>
      {
        new SchemaInputAttrMsgs("DaysOfWeek.Monday", FieldType.checkbox, "Monday", "When checked evaluation is performed for Mondays", new AttributeShowOnSelect("Type", "2"), null),
        new SchemaInputAttrMsgs("DaysOfWeek.Tuesday", FieldType.checkbox, "Tuesday", "When checked evaluation is performed for Tuesdays", new AttributeShowOnSelect("Type", "2"), null),
        new SchemaInputAttrMsgs("DaysOfWeek.Wednesday", FieldType.checkbox, "Wednesday", "When checked evaluation is performed for Wednesdays", new AttributeShowOnSelect("Type", "2"), null),
        new SchemaInputAttrMsgs("DaysOfWeek.Thursday", FieldType.checkbox, "Thursday", "When checked evaluation is performed for Thursdays", new AttributeShowOnSelect("Type", "2"), null),
        new SchemaInputAttrMsgs("DaysOfWeek.Friday", FieldType.checkbox, "Friday", "When checked evaluation is performed for Fridays", new AttributeShowOnSelect("Type", "2"), null),
        new SchemaInputAttrMsgs("DaysOfWeek.Saturday", FieldType.checkbox, "Saturday", "When checked evaluation is performed for Saturdays", new AttributeShowOnSelect("Type", "2"), null),
        new SchemaInputAttrMsgs("DaysOfWeek.Sunday", FieldType.checkbox, "Sunday", "When checked evaluation is performed for Sundays", new AttributeShowOnSelect("Type", "2"), null)
      };

      var schemaAcordion = new SchemaAccordionAttrIfOnSelect("accordionDaysOfWeek", "Days: {{($AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Monday?'Monday, ':'') + ($AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Tuesday?'Tuesday, ':'') + ($AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Wednesday?'Wednesday, ':'') + ($AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Thursday?'Thursday, ':'') + ($AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Friday?'Friday, ':'') + ($AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Saturday?'Saturday, ':'') + ($AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Sunday?'Sunday':'')}}", "Type", "2");
      schemaAcordion.schema.AddRange(requiredCheckboxes);

      schemaContainersCheckbox.containers.Add(schemaAcordion);

      schema.Add(schemaContainersCheckbox);

      schema.Add(new SchemaSelect("Start.DayOfWeek", "Start day", "Choose start day for interval", "(key*1) as value for (key,value) in $AutoField.values.DayOfWeek") { attr = new AttributeIfOnSelect("Type", "0", "1") });
      schema.Add(new SchemaInputAttrMsgs("Start.Time", FieldType.text, "Start time", "Time of day", new AttributeRequired { Required = false }, new MessageRequired { Required = "Warning log text is required" }));
      schema.Add(new SchemaSelect("End.DayOfWeek", "End day", "Choose end day for interval", "(key*1) as value for (key,value) in $AutoField.values.DayOfWeek") { attr = new AttributeIfOnSelect("Type", "0", "1") });
      schema.Add(new SchemaInputAttrMsgs("End.Time", FieldType.text, "End time", "Time of day", new AttributeRequired { Required = false }, new MessageRequired { Required = "Warning log text is required" }));

      schemaContainers.AddSchemaInContainer("accordionInterval", "<span ng-show=\"!$AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Partial Interval: {{$AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DisplayName!=null&&$AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DisplayName.length>0?$AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DisplayName:('#' + ($index + 1))}}", schema);

      var schemaList = new List<ISchema>();
      schemaList.Add(schemaContainers);

      return schemaList;
    }

    private static ISchema GetPostgreSQLDatabases()
    {
      var schemaPostgreSQLDatabase = new Gallerel.MonitoringAgent.SQL.Models.Settings.PostgreSqlDatabase();
      schemaPostgreSQLDatabase.Enabled = true;
      schemaPostgreSQLDatabase.Name = string.Empty;
      schemaPostgreSQLDatabase.Description = string.Empty;
      schemaPostgreSQLDatabase.ApplicationId = 1;
      schemaPostgreSQLDatabase.ConnectionString = string.Empty;

      var schemaPostgreSQLDatabases = new SchemaRepeat("PostgreSqlDatabases", "PostgreSQL database configurations", "The list of connections to PostgreSQL databases from where to collect information", RepeatPostgreSQLDatabasesSchema(), schemaPostgreSQLDatabase);

      return schemaPostgreSQLDatabases;
    }

    private static List<ISchema> RepeatPostgreSQLDatabasesSchema()
    {
      var schema = new List<ISchema>();

      var schemaContainersPostgreSQL = new SchemaContainers(ContainerType.accordion);

      schema.Add(new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, this PostgreSQL database configuration will be monitored"));
      schema.Add(new SchemaInputAttrMsgs("Name", FieldType.text, "Configuration name", "Name of this configuration",
        new AttributeRequired { Required = true },
        new MessageRequired { Required = "PostgreSQL configuration name  is required" }));
      schema.Add(new SchemaInput("Description", FieldType.text, "Description", "Short user friendly description this configuration"));
      schema.Add(new SchemaInputAttrMsgs("ConnectionString", FieldType.text, "Connection string", "The connection string used by the for this configuration",
        new AttributeRequired { Required = true },
        new MessageRequired { Required = "Connection string is required" }));
      schema.Add(new SchemaInputAttrMsgs("ApplicationId", FieldType.number, "Application Id", "The application id for Resources part of this configuration",
        new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 1 },
        new MessageRequired { Required = "Application Id is required." }));

      var schemaContainersPostgreSQLDetails = new SchemaContainers(ContainerType.tab);
      schemaContainersPostgreSQLDetails.AddSchemaInContainer("tabAzureSqlStatements", "PostgreSQL statements ({{$AutoField.this.PostgreSqlDatabases[$index].SqlStatements.length}})", GetPostgreSQLDatabaseSqlStatements());

      schema.Add(schemaContainersPostgreSQLDetails);

      schemaContainersPostgreSQL.AddSchemaInContainer("accordionServer", "<span ng-show=\"!$AutoField.this.PostgreSqlDatabases[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> PostgreSQL Database: {{$AutoField.this.PostgreSqlDatabases[$index].Name}}", schema);

      var schemaList = new List<ISchema>
      {
        schemaContainersPostgreSQL
      };

      return schemaList;
    }

    private static ISchema GetPostgreSQLDatabaseSqlStatements()
    {
      var schemaSqlStatement = new SchemaRepeat("SqlStatements", "PostgreSQL statement configurations", "", RepeatPostgreSQLDatabaseStatementsSchema(), new Gallerel.MonitoringAgent.SQL.Models.Settings.SqlStatement
      {
        Enabled = true,
        ApplicationId = 1,
        Description = string.Empty,
        CommandType = System.Data.CommandType.Text,
        DisplayName = string.Empty,
        ExecuteCommand = string.Empty
      });

      return schemaSqlStatement;
    }

    private static List<ISchema> RepeatPostgreSQLDatabaseStatementsSchema()
    {

      var schema = new List<ISchema>();

      schema.AddApplicationIdSchema();

      schema.Add(new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, this SQL Statement is monitored"));
      schema.Add(new SchemaInputAttrMsgs("DisplayName", FieldType.text, "Display Name", "The user friendly name of this resource as provided to end users within Monitor Views", new AttributeRequired { Required = true }, new MessageRequired { Required = "Display Name is required" }));
      schema.Add(new SchemaSelect("CommandType", "Command Type", "The type of SQL command", "(key*1) as value for (key,value) in $AutoField.values.ExecutePostgreSQLCommands"));
      schema.Add(new SchemaCodemirror("ExecuteCommand", "Execute Command", "The SQL command(s) to execute", "sql"));
      schema.Add(new SchemaInput("Description", FieldType.text, "Description", "User friendly description for SQL Statement resource"));

      var schemaContainers = new SchemaContainers(ContainerType.accordion);
      schemaContainers.AddSchemaInContainer("accordionsSqlStatements", "<span ng-show=\"!$AutoField.this.PostgreSqlDatabases[$parent.$index].SqlStatements[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> SQL statement: {{$AutoField.this.PostgreSqlDatabases[$parent.$index].SqlStatements[$index].DisplayName}}", schema);

      var schemaList = new List<ISchema>();
      schemaList.Add(schemaContainers);

      return schemaList;
    }

    private static ISchema GetAzureSQLDatabases()
    {
      // Initial cofigurations
      var schemaAzureSQLDatabase = new Gallerel.MonitoringAgent.SQL.Models.Settings.AzureSqlDatabase();
      schemaAzureSQLDatabase.Enabled = true;
      schemaAzureSQLDatabase.Name = string.Empty;
      schemaAzureSQLDatabase.Description = string.Empty;
      schemaAzureSQLDatabase.ApplicationId = 1;
      schemaAzureSQLDatabase.ConnectionString = "Server=tcp:[serverName].database.windows.net;Database=myDataBase;User ID =[LoginForDb]@[serverName];Password=myPassword;Trusted_Connection=False;Encrypt=True;";
      schemaAzureSQLDatabase.SizeCheck = new Gallerel.MonitoringAgent.SQL.Models.Settings.AzureSqlSizeCheck() { Enabled = true, SizeEvaluationType = Gallerel.MonitoringAgent.SQL.Models.Settings.SizeEvaluationType.Percent, WarningSize = 80, ErrorSize = 90 };

      var schemaAzureSQLDatabases = new SchemaRepeat("AzureSqlDatabases", "Azure SQL database configurations", "The list of connections to Azure SQL databases from where to collect information", RepeatAzureSqlDatabasesSchema(), schemaAzureSQLDatabase);

      return schemaAzureSQLDatabases;
    }

    private static List<ISchema> RepeatAzureSqlDatabasesSchema()
    {
      var schema = new List<ISchema>();

      var schemaContainersAzureSQL = new SchemaContainers(ContainerType.accordion);
      schema.Add(new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, this Azure SQL database configuration will be monitored"));
      schema.Add(new SchemaInputAttrMsgs("Name", FieldType.text, "Configuration name", "Name of this configuration",
        new AttributeRequired { Required = true },
        new MessageRequired { Required = "Azure SQL database configuration name is required" }));
      schema.Add(new SchemaInput("Description", FieldType.text, "Description", "Short user friendly description this configuration"));
      schema.Add(new SchemaInputAttrMsgs("ConnectionString", FieldType.text, "Connection string", "The connection string used by the for this configuration",
        new AttributeRequired { Required = true },
        new MessageRequired { Required = "Connection string is required" }));
      schema.Add(new SchemaInputAttrMsgs("ApplicationId", FieldType.number, "Application Id", "The application id for Resources part of this configuration",
        new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 1 },
        new MessageRequired { Required = "Application Id is required." }));

      var schemaContainersAzureSQLDetail = new SchemaContainers(ContainerType.tab);
      schemaContainersAzureSQLDetail.AddSchemaInContainer("tabAzureSizeChecks", "<span ng-show=\"!$AutoField.this.AzureSqlDatabases[$index].SizeCheck.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Size check", GetAzureSqlDatabaseSizeCheck());
      schemaContainersAzureSQLDetail.AddSchemaInContainer("tabAzureSqlStatements", "SQL statements ({{$AutoField.this.AzureSqlDatabases[$index].SqlStatements.length}})", GetAzureSqlDatabaseSqlStatements());

      schema.Add(schemaContainersAzureSQLDetail);

      schemaContainersAzureSQL.AddSchemaInContainer("accordionServer", "<span ng-show=\"!$AutoField.this.AzureSqlDatabases[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Azure SQL Database: {{$AutoField.this.AzureSqlDatabases[$index].Name}}", schema);

      var schemaList = new List<ISchema>
      {
        schemaContainersAzureSQL
      };

      return schemaList;
    }

    private static List<ISchema> GetAzureSqlDatabaseSizeCheck()
    {
      var schema = new List<ISchema>();
      schema.Add(new SchemaInputAttrMsgs("SizeCheck.Enabled", FieldType.checkbox, "Enable feature Monitoring for database Size Check", "Enabled when checked", null, null));
      schema.Add(new SchemaSelect("SizeCheck.SizeEvaluationType", "Size Evaluation Type", "The type of evaluation to use for the size check", "(key*1) as value for (key,value) in $AutoField.values.SizeEvaluationType"));
      schema.Add(new SchemaInputAttrMsgs("SizeCheck.WarningSize", FieldType.number, "Warning Size", "The size when the database to trigger Warning alert",
        new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 0 },
        new MessageRequired { Required = "Warning Size" }));
      schema.Add(new SchemaInputAttrMsgs("SizeCheck.ErrorSize", FieldType.number, "Error Size", "The size when the database to trigger Error alert",
        new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 0 },
        new MessageRequired { Required = "Error Size" }));
      schema.Add(new SchemaInput("SizeCheck.Description", FieldType.text, "Description", "Short description for the size check."));

      return schema;
    }

    private static ISchema GetAzureSqlDatabaseSqlStatements()
    {

      var schemaSqlStatement = new SchemaRepeat("SqlStatements", "SQL statement configurations", "", RepeatAzureSqlDatabaseStatementsSchema(), new Gallerel.MonitoringAgent.SQL.Models.Settings.SqlStatement
      {
        Enabled = true,
        ApplicationId = 1,
        Description = string.Empty,
        CommandType = System.Data.CommandType.Text,
        DisplayName = string.Empty,
        ExecuteCommand = string.Empty
      });

      return schemaSqlStatement;
    }

    private static List<ISchema> RepeatAzureSqlDatabaseStatementsSchema()
    {

      var schema = new List<ISchema>();

      schema.AddApplicationIdSchema();

      schema.Add(new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, this SQL Statement is monitored"));
      schema.Add(new SchemaInputAttrMsgs("DisplayName", FieldType.text, "Display Name", "The user friendly name of this resource as provided to end users within Monitor Views", new AttributeRequired { Required = true }, new MessageRequired { Required = "Display Name is required" }));
      schema.Add(new SchemaSelect("CommandType", "Command Type", "The type of SQL command", "(key*1) as value for (key,value) in $AutoField.values.ExecuteCommands"));
      schema.Add(new SchemaCodemirror("ExecuteCommand", "Execute Command", "The SQL command(s) to execute", "sql"));
      schema.Add(new SchemaInput("Description", FieldType.text, "Description", "User friendly description for SQL Statement resource"));

      var schemaContainers = new SchemaContainers(ContainerType.accordion);
      schemaContainers.AddSchemaInContainer("accordionsSqlStatements", "<span ng-show=\"!$AutoField.this.AzureSqlDatabases[$parent.$index].SqlStatements[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> SQL statement: {{$AutoField.this.AzureSqlDatabases[$parent.$index].SqlStatements[$index].DisplayName}}", schema);

      var schemaList = new List<ISchema>
      {
        schemaContainers
      };

      return schemaList;
    }

    private static SchemaRepeat RepeatApplications()
    {

      var schemaApplications = new SchemaRepeat("Applications", "Application configurations", "", RepeatApplicationsSchema(), new Application
      {
        ApplicationId = 1,
        Name = string.Empty,
        Description = string.Empty
      });

      return schemaApplications;
    }

    private static List<ISchema> RepeatApplicationsSchema()
    {

      var schema = new List<ISchema>
      {
        new SchemaInputAttrMsgs("ApplicationId", FieldType.number, "ApplicationId", "A unique Id, this number must be greater than 0 (zero)",
          new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 1 }, new MessageRequired { Required = "Unique positive id (integer) for the Application" }),
        new SchemaInputAttrMsgs("Name", FieldType.text, "Name", "Name of the Application", new AttributeRequired { Required = true }, new MessageRequired { Required = "Enter a unique name for the Application" }),
        new SchemaInput("Description", FieldType.textarea, "Description", "A short user friendly description about the Application")
      };

      var schemaContainers = new SchemaContainers(ContainerType.accordion);
      schemaContainers.AddSchemaInContainer("accordionsApplication", "{{$AutoField.this.Applications[$index].ApplicationId}}: {{$AutoField.this.Applications[$index].Name}}", schema);

      var schemaList = new List<ISchema>
      {
        schemaContainers
      };

      return schemaList;
    }

    private static List<ISchema> GetBackup()
    {
      var schema = new List<ISchema>
      {
        new SchemaInput("Backup.Enabled", FieldType.checkbox, "Enable feature Monitoring of SQL Backups", "Enabled when checked")
      };
      schema.Add(new SchemaInputAttrMsgs("Backup.WarningTimeSpan", FieldType.text, "Warning Time Span", "The longest allowed timespan for warning on last backup in general format (days.hours:minutes:seconds e.g 7.12:30:59)",
        new AttrShowRequiredOnCheckbox("Backup.Enabled"), new MessageRequired { Required = "Warning Time Span" }));

      schema.Add(new SchemaInputAttrMsgs("Backup.ErrorTimeSpan", FieldType.text, "Error Time Span", "The longest allowed timespan for error on last backup in general format (days.hours:minutes:seconds e.g 7.12:30:59)",
        new AttrShowRequiredOnCheckbox("Backup.Enabled"), new MessageRequired { Required = "Error Time Span" }));

      schema.Add(new SchemaInputAttrMsgs("Backup.Description", FieldType.text, "Description", "User friendly description for resource", new AttributeShowOnCheckbox("Backup.Enabled"), null));

      var schemaSpecificBackups = new SchemaRepeat("Backup.SpecificBackups", "Specific backup configurations", "", RepeatSpecificBackupsSchema(), new Gallerel.MonitoringAgent.SQL.Models.Settings.SpecificBackup
      {
        ApplicationId = 0,
        DatabaseName = string.Empty,
        Description = string.Empty,
        ErrorTimeSpan = string.Empty,
        WarningTimeSpan = string.Empty
      });

      schema.Add(schemaSpecificBackups);

      return schema;
    }

    private static List<ISchema> RepeatSpecificBackupsSchema()
    {
      var schema = new List<ISchema>();

      schema.AddApplicationIdSchema();

      schema.Add(new SchemaInputAttrMsgs("DatabaseName", FieldType.text, "Database name", "The name of the specific database", new AttributeRequired { Required = true }, new MessageRequired { Required = "Database Name is required" }));
      schema.Add(new SchemaInputAttrMsgs("WarningTimeSpan", FieldType.text, "Warning Time Span", "The longest allowed timespan before state 'Warning' is set for this specific database. Format (days.hours:minutes:seconds e.g 7.12:30:59)", new AttributeRequired { Required = true }, new MessageRequired { Required = "Warning Time Span" }));
      schema.Add(new SchemaInputAttrMsgs("ErrorTimeSpan", FieldType.text, "Error Time Span", "The longest allowed timespan before state 'error' is set for this specific database. Format (days.hours:minutes:seconds e.g 7.12:30:59)", new AttributeRequired { Required = true }, new MessageRequired { Required = "Error Time Span" }));
      schema.Add(new SchemaInput("Description", FieldType.text, "Description", "User friendly description for specific SQL backup configuration"));

      var schemaContainers = new SchemaContainers(ContainerType.accordion);
      schemaContainers.AddSchemaInContainer("accordionsSpecificBackups", "Backup: {{$AutoField.this.Connections[$parent.$index].Backup.SpecificBackups[$index].DatabaseName}}", schema);

      var schemaList = new List<ISchema>
      {
        schemaContainers
      };

      return schemaList;
    }

    private static List<ISchema> GetSettings()
    {
      var schema = new List<ISchema>
      {
        new SchemaInputAttrMsgs("Environment", FieldType.text, "Environment", "The name for the type of environment (Test/Prod/QA)", new AttributeRequired { Required = true }, new MessageRequired { Required = "Environment is required" }),
        new SchemaCheckbox("Debug", "Debug", "When checked, the monitoring agent writes detailed debug information to the local log file. This option is disabled by default"),
        new SchemaSelect("CultureInfo", "Culture Information", "Culture information defines the culturally appropriate format of displaying dates and times", "(key) as value for (key,value) in $AutoField.values.CultureInfoList")
      };

      return schema;
    }

    private static void AddApplicationIdSchema(this List<ISchema> schema, string parentObjectName = null, IAttribute otherAttrThanDefault = null)
    {
      string parentName = string.Empty;

      if (!string.IsNullOrWhiteSpace(parentObjectName))
      {
        parentName = $"{parentObjectName}.";
      }

      if (otherAttrThanDefault == null)
      {
        var attr = new AttributeRequiredMaxMin
        {
          Required = true,
          Max = Int32.MaxValue,
          Min = 0,
        };
        otherAttrThanDefault = attr;
      }

      schema.Add(new SchemaInputAttrMsgs($"{parentName}ApplicationId", FieldType.number, "Application Id", "Enter the Id of an Application to assign an Application to the Resources", otherAttrThanDefault, new MessageRequired { Required = "Application Id is required" }));
    }

    private static void AddSchema(this AutoFieldsContainer container, ISchema schema)
    {
      container.schema.Add(schema);
    }

    public class SchemaAccordionAttrIfOnSelect : SchemaAcordion
    {
      public SchemaAccordionAttrIfOnSelect(string property, string name, string select, string selectValue) : base(property, name)
      {
        this.attr = new AttributeShowOnSelect(select, selectValue);
      }

      public IAttribute attr { get; set; }
    }

    public class AttributeIfOnSelect : IAttribute
    {
      public AttributeIfOnSelect(string select, string selectValue)
      {
        this.ngShow = $"$data.{select} == {selectValue}";
        this.ngRequired = this.ngShow;
      }

      public AttributeIfOnSelect(string select, string selectValue, string selectValue2)
      {
        this.ngShow = $"$data.{select} == {selectValue} || $data.{select} == {selectValue2}";
        this.ngRequired = this.ngShow;
      }

      public AttributeIfOnSelect(string select, string selectValue, string selectValue2, string selectValue3)
      {
        this.ngShow = $"$data.{select} == {selectValue} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
        this.ngRequired = this.ngShow;
      }

      public string ngShow { get; set; }
      public string ngRequired { get; set; }
    }
  }
}
