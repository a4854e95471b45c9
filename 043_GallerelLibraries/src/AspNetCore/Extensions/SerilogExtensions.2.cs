/*
 * Replaces the host's logging with Serilog, configured from the given configuration section
 * (Logging:LogLevel unless the caller names another).
 */
using Microsoft.AspNetCore.Builder;
using Serilog;
using Serilog.Settings.Configuration;

namespace Gallerel.Libraries.AspNetCore.Extensions;

public static class SerilogExtensions
{
    public static void UseSerilogGallerel(this WebApplicationBuilder builder, string sectionName = "Logging:LogLevel")
    {
        builder.Host.UseSerilog((context, configuration) =>
            configuration.ReadFrom.Configuration(context.Configuration, new ConfigurationReaderOptions
            {
                SectionName = sectionName
            }));
    }
}
