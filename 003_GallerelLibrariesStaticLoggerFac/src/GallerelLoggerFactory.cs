using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Gallerel.Libraries.StaticLoggerFactory;

public static class GallerelLoggerFactory
{
    /// <summary>
    /// Starts as the null factory so loggers created before Init discard output instead of failing.
    /// </summary>
    private static ILoggerFactory _loggerFactory = NullLoggerFactory.Instance;

    public static void Init(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory;
    }

    public static ILogger CreateLogger(Type type)
    {
        // Loggers created before Init stay silent.
        return _loggerFactory.CreateLogger(type);
    }
}
