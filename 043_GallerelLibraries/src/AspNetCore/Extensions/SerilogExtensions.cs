/*
 * Hooks Serilog into the web host so that loggers are built from app configuration, read from the
 * section named by sectionName, which defaults to "Logging:LogLevel".
 */
using Microsoft.AspNetCore.Builder;
using Serilog;
using Serilog.Settings.Configuration;

namespace Gallerel.Libraries.AspNetCore.Extensions;

public static class SerilogExtensions
{
    public static void UseSerilogGallerel(this WebApplicationBuilder builder, string sectionName = "Logging:LogLevel") //use WebApplicationBuilder
    {
        _ = builder.Host.UseSerilog((context, configuration) => configuration.ReadFrom.Configuration(context.Configuration, new ConfigurationReaderOptions() { SectionName = sectionName })); // string argument to use in the section name //useSerilog extension method
    }
}
