/*
 * Builds an AppDbContext for EF Core command-line tools without starting the application host. It
 * resolves the environment name, layers configuration from JSON files and environment variables,
 * then picks a connection string and enables SQL Server retries.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Configuration;

namespace Gallerel.Core.McpServer.Data;

/// <summary>
/// Design-time factory for EF Core CLI tools (e.g. dotnet ef dbcontext scaffold).
/// Reads the connection string from appsettings.{ENV}.json using the same
/// environment-variable convention as the main application.
/// </summary>
public class AppDbContextFactory : IDesignTimeDbContextFactory<AppDbContext>
{
    public AppDbContext CreateDbContext(string[] args)
    {
        var environment = System.Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")
                         ?? "Development";

        var baseDir = System.IO.Directory.GetCurrentDirectory();

        // Later sources win: environment variables override appsettings.{environment}.json, which
        // overrides appsettings.json. Both files are optional, so running from a directory without
        // them falls through to the LocalDB default.
        var config = new ConfigurationBuilder()
            .SetBasePath(baseDir)
            .AddJsonFile("appsettings.json", optional: true)
            .AddJsonFile($"appsettings.{environment}.json", optional: true)
            .AddEnvironmentVariables()
            .Build();

        var connectionString = config.GetConnectionString("AppDb")
                               ?? config.GetConnectionString("DefaultConnection")
                               ?? "Server=(localdb)\\MSSQLLocalDB;Database=GallerelApp;Trusted_Connection=True;TrustServerCertificate=True";

        var optionsBuilder = new DbContextOptionsBuilder<AppDbContext>();
        // Retries transient failures up to five times, with delays capped at 15 seconds. A null
        // errorNumbersToAdd keeps only the provider's built-in transient error list.
        optionsBuilder.UseSqlServer(connectionString, o =>
            o.EnableRetryOnFailure(maxRetryCount: 5,
                                   maxRetryDelay: TimeSpan.FromSeconds(15),
                                   errorNumbersToAdd: null));

        return new AppDbContext(optionsBuilder.Options);
    }
}
