/*
 * Holds the fixed list of monitoring categories with their numeric identifiers, names and
 * descriptions, and groups category identifiers by platform. The Categories property builds a
 * case-insensitive name-to-identifier lookup from CreateCategories the first time it is read.
 * After that it returns the same dictionary. The three sets split the identifiers into SQL Server
 * (including SSIS), Azure SQL and PostgreSQL groups.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.Database.Models;
using System;
using System.Collections.Generic;
using static System.StringComparer;

namespace Gallerel.MonitoringAgent.Database.Helpers
{
  public static class CategoriesHelper
  {

    /// <summary>
    /// Keys compare with OrdinalIgnoreCase, so "sql jobs" and "SQL Jobs" find the same entry.
    /// </summary>
    static readonly Dictionary<string, DatabaseCategoryId> _Categories = new Dictionary<string, DatabaseCategoryId>(OrdinalIgnoreCase);

    /// <summary>
    /// Builds a fresh list on each call. Each CategoryId is later cast to DatabaseCategoryId, so a
    /// number here must match the enum value of the category it names. Names must stay unique
    /// because they become dictionary keys.
    /// </summary>
    public static List<Category> CreateCategories()
    {
      return new List<Category>{new Category { CategoryId = 4, Name = "SQL Backups", Description = "Check for SQL backups" },
                        new Category { CategoryId = 5, Name = "SQL Jobs", Description = "Check for SQL Jobs" },
                        new Category { CategoryId = 6, Name = "SQL Size Checks", Description = "Check for SQL database size checks" },
                        new Category { CategoryId = 7, Name = "SQL Statements", Description = "Run and evaluate SQL statements including AdHoc and stored procedures" },
                        new Category { CategoryId = 13, Name = "SSIS Package", Description = "Check for SSIS packages" },
                        new Category { CategoryId = 12, Name = "SSIS Entry Package", Description = "Package that is set as an entry point in the project" },
                        new Category { CategoryId = 11, Name = "SSIS Project", Description = "Check for SSIS projects" },
                        new Category { CategoryId = 10, Name = "SSIS Instance", Description = "" },
                        new Category { CategoryId = 1, Name = "SQL Instance", Description = "Verify a Microsoft SQL Server instance connection" },
                        new Category { CategoryId = 21, Name = "Azure - SQL Size Checks", Description = "" },
                        new Category { CategoryId = 20, Name = "Azure - SQL Database", Description = "Verify a Azure SQL Database connection" },
                        new Category { CategoryId = 22, Name = "Azure - SQL Statements", Description = "" },
                        new Category { CategoryId = 31, Name = "PostgreSQL - SQL Statements", Description = "" },
                        new Category { CategoryId = 30, Name = "PostgreSQL - Server", Description = "Verify a PostgreSQL server connection" },
                        new Category { CategoryId = 3, Name = "SQL Blocking", Description = "Blocking is an unavoidable and by-design characteristic of any relational database management system (RDBMS) with lock-based concurrency. In SQL Server, blocking occurs when one session holds a lock on a specific resource and a second SPID attempts to acquire a conflicting lock type on the same resource." },
                        new Category { CategoryId = 2, Name = "SQL Server Agent", Description = "SQL Server Agent" } };
    }

    public static Dictionary<string, DatabaseCategoryId> Categories
    {
      get
      {
        // An empty dictionary is taken as not yet filled. Once filled it is not rebuilt, so later
        // calls to CreateCategories do not change it. Adding a duplicate name would throw from
        // Dictionary.Add.
        if (_Categories.Count == 0)
        {
          foreach (var item in CreateCategories())
          {
            _Categories.Add(item.Name, (DatabaseCategoryId)item.CategoryId);
          }
        }

        return _Categories;
      }
    }

    /// <summary>
    /// SSIS categories are grouped with SQL Server, so a membership test against this set covers
    /// both.
    /// </summary>
    public static HashSet<DatabaseCategoryId> CategoriesForSqlServer = new HashSet<DatabaseCategoryId>() {DatabaseCategoryId.SQLSERVER_AGENT,
      DatabaseCategoryId.SQLSERVER_BACKUPS,
      DatabaseCategoryId.SQLSERVER_BLOCKING,
      DatabaseCategoryId.SQLSERVER_INSTANCE,
      DatabaseCategoryId.SQLSERVER_JOBS,
      DatabaseCategoryId.SQLSERVER_SIZECHECKS,
      DatabaseCategoryId.SQLSERVER_STATEMENTS,
      DatabaseCategoryId.SSIS_ENTRY_POINT_PACKAGE,
      DatabaseCategoryId.SSIS_INSTANCE,
      DatabaseCategoryId.SSIS_PACKAGE,
      DatabaseCategoryId.SSIS_PROJECT};

    /// <summary>
    /// These include the size-check and database identifiers that AzureSqlDatabaseHelper stamps on
    /// its resources.
    /// </summary>
    public static HashSet<DatabaseCategoryId> CategoriesForAzure = new HashSet<DatabaseCategoryId>() {DatabaseCategoryId.AZURESQL_DATABASE,
      DatabaseCategoryId.AZURESQL_SIZECHECKS,
      DatabaseCategoryId.AZURESQL_STATEMENTS };

    /// <summary>
    /// These match the server and statement identifiers that PostgreSqlDatabaseHelper assigns to
    /// its resources.
    /// </summary>
    public static HashSet<DatabaseCategoryId> CategoriesForPostgreSql = new HashSet<DatabaseCategoryId>() {DatabaseCategoryId.POSTGRESQL_SERVER,
      DatabaseCategoryId.POSTGRESQL_STATEMENTS  };
  }
}
