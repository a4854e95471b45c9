/*
 * Turns Azure SQL Database checks into monitoring resources. CheckAvailability opens and closes a
 * connection and returns success, handing back any exception through its out parameter. That bool
 * and exception have the same shape as the isConnectionAvailable and exception parameters taken by
 * AzureDatabase and EvaluateSizeCheck. Each evaluating method returns a new ResourcesApplications
 * holding one Resource. The resource starts as OK and is downgraded to Critical, Warning or
 * Unknown. The size check compares a measured value with configured thresholds, and GetLogText
 * renders the breached threshold as a culture-formatted percentage or as megabytes.
 */
using log4net;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.AzureSQL;
using Gallerel.MonitoringAgent.Database.Models.Settings.AzureSqlDatabase;
using Gallerel.MonitoringAgent.Database.Models.ViewModels;
using System;

namespace Gallerel.MonitoringAgent.Database.Helpers
{
  public class AzureSqlDatabaseHelper : StatementEvaluator
  {
    protected static readonly ILog _log = LogManager.GetLogger("Azure SQL Database Helper");
    private readonly ExtendedServiceSettings _settings;

    public AzureSqlDatabaseHelper(ExtendedServiceSettings settings)
    {
      this._settings = settings;
    }

    /// <summary>
    /// Returns true only if the connection string opens. On any exception it logs the configuration
    /// name, passes the exception out and returns false.
    /// </summary>
    internal bool CheckAvailability(AzureSqlDatabaseSettings azureSqlDatabase, out System.Exception exception)
    {
      exception = null;

      try
      {
        using (var conn = new SqlConnection(azureSqlDatabase.ConnectionString))
        {
          conn.Open();
          conn.Close();
        }
      }
      catch (System.Exception e)
      {
        exception = e;
        AzureSqlDatabaseHelper._log.Error("Failed to connect to Azure SQL Database for configuration (" + azureSqlDatabase.Name + ")", e);
        return false;
      }

      return true;
    }
    #region SizeCheck

    /// <summary>
    /// Size is evaluated only when the connection is available and a size reading exists. Otherwise
    /// the resource is Unknown, with the reading's ErrorText or a fixed connection message. The
    /// error threshold is tested first and returns at once, so a value above both limits is
    /// Critical, not Warning. A threshold of zero or less switches that level off.
    /// </summary>
    public ResourcesApplications EvaluateSizeCheck(string databaseName,
      AzureSqlDatabaseSettings azureSqlDatabase,
      AzureDatabaseSizeState azureDatabaseSize,
      bool isConnectionAvailable, Application application)
    {
      ResourcesApplications newResult = new ResourcesApplications();

      Resource resource = new Resource()
      {
        Name = databaseName,
        CategoryId = (int)DatabaseCategoryId.AZURESQL_SIZECHECKS,
        ApplicationId = application.ApplicationId,
        StatusCode = ResourceStatusCode.OK,
        LogText = string.Empty
      };

      newResult.Resources.Add(resource);

      if (isConnectionAvailable && azureDatabaseSize.AzureDatabaseSize != null)
      {
        if (azureDatabaseSize.AzureDatabaseSize != null)
        {
          resource.Name = azureDatabaseSize.AzureDatabaseSize.Name;
        }

        double maxSize;

        // In percent mode the reading is scaled by 100 so it compares with thresholds written as
        // whole percents. For example, a fraction of 0.85 becomes 85, which exceeds an ErrorSize
        // of 80.
        if (azureSqlDatabase.SizeCheck.SizeEvaluationType == Models.Settings.SizeEvaluationType.Percent)
        {
          maxSize = azureDatabaseSize.AzureDatabaseSize.GetPercent() * 100;
        }
        else
        {
          maxSize = azureDatabaseSize.AzureDatabaseSize.UsedSpace;
        }

        if (azureSqlDatabase.SizeCheck.ErrorSize > 0 && maxSize > azureSqlDatabase.SizeCheck.ErrorSize)
        {
          resource.StatusCode = ResourceStatusCode.Critical;
          resource.LogText = GetLogText(azureSqlDatabase, "Error", azureSqlDatabase.SizeCheck.ErrorSize);
          return newResult;
        }

        if (azureSqlDatabase.SizeCheck.WarningSize > 0 && maxSize > azureSqlDatabase.SizeCheck.WarningSize)
        {
          resource.StatusCode = ResourceStatusCode.Warning;
          resource.LogText = GetLogText(azureSqlDatabase, "Warning", azureSqlDatabase.SizeCheck.WarningSize);
          return newResult;
        }
      }
      else
      {
        if (!string.IsNullOrWhiteSpace(azureDatabaseSize.ErrorText))
        {
          resource.LogText = azureDatabaseSize.ErrorText;
        }
        else {
          resource.LogText = "Could not evaluate size because connection " +
            "to Azure SQL Database failed.";
        }
        resource.StatusCode = ResourceStatusCode.Unknown;
      }

      return newResult;
    }

    /// <summary>
    /// maxSize here is the configured threshold, not the measured value. In percent mode it is
    /// divided by 100 and printed with the P format, which multiplies back by 100, so a threshold
    /// of 80 reads as 80 % with no decimals. In absolute mode it gets an MB suffix.
    /// </summary>
    private string GetLogText(AzureSqlDatabaseSettings azureSqlDatabase, string type, double maxSize)
    {
      string valueText;
      if (azureSqlDatabase.SizeCheck.SizeEvaluationType == Models.Settings.SizeEvaluationType.Percent)
      {
        var nfi = Cultures.TryCultureOrCurrent(this._settings.CultureInfo).NumberFormat;
        nfi.PercentDecimalDigits = 0;
        valueText = (maxSize / 100).ToString("P", nfi);
      }
      else
      {
        valueText = string.Format("{0} MB", maxSize);
      }

      return $"Size {type}, the database is above the threshold of {valueText}";
    }
    #endregion

    /// <summary>
    /// Reports the connection check itself. The resource is OK when the connection is available.
    /// Otherwise it is Unknown, and exception.Message is read for the log text.
    /// </summary>
    public ResourcesApplications AzureDatabase(AzureSqlDatabaseSettings azureSqlDatabase,
      bool isConnectionAvailable, System.Exception exception, Application application)
    {
      ResourcesApplications newResult = new ResourcesApplications();

      Resource resource = new Resource()
      {
        CategoryId = (int)DatabaseCategoryId.AZURESQL_DATABASE,
        ApplicationId = application.ApplicationId,
        Name = azureSqlDatabase.Name,
        Description = azureSqlDatabase.Description,
        StatusCode = ResourceStatusCode.OK,
        ErrorCode = 0
      };

      newResult.Resources.Add(resource);

      if (!isConnectionAvailable)
      {
        resource.StatusCode = ResourceStatusCode.Unknown;
        resource.LogText = "Failed to connect to Azure SQL Database. Exception: '" + exception.Message + "'";
      }

      return newResult;
    }
  }
}
