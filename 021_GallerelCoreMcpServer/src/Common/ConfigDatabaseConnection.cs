namespace Gallerel.Core.McpServer.Common;

/// <summary>The configuration database connection, read from <c>ConnectionStrings:GallerelConfig</c>.</summary>
public sealed class ConfigDatabaseConnection(IConfiguration configuration)
{
    /// <summary>Read on every call, so a reloaded setting is seen by the next scope.</summary>
    public string GetConnectionString()
    {
        var connectionString = configuration.GetConnectionString("GallerelConfig");
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new InvalidOperationException("Connection string for 'GallerelConfig' is not configured.");
        }

        return connectionString;
    }
}

public static class ConfigDatabaseConnectionRegistration
{
    public static IServiceCollection AddConfigDatabaseConnection(this IServiceCollection services)
    {
        services.AddSingleton<ConfigDatabaseConnection>();
        return services;
    }
}
