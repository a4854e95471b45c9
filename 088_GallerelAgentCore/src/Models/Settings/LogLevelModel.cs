/*
 * Models the Serilog section written into the settings file: minimum levels with an override for
 * Gallerel, enrichers, and sinks that each carry a name and an argument object.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Core.Models.Settings;

public class LogLevelModel
{
    public Minimumlevel MinimumLevel { get; set; }

    public string[] Enrich { get; set; }

    public Writeto[] WriteTo { get; set; }
}

public class Minimumlevel
{
    public string Default { get; set; }

    public Override Override { get; set; }
}

public class Override
{
    public string Gallerel { get; set; }
}

/// <summary>
/// JsonDerivedType without a discriminator makes System.Text.Json write the runtime FileArgs or
/// ConsoleArgs properties for an ArgsBase-typed value, with no type marker.
/// </summary>
[JsonDerivedType(typeof(FileArgs))]
[JsonDerivedType(typeof(ConsoleArgs))]
public class ArgsBase
{

}

public class Writeto
{
    public string Name { get; set; }

    public ArgsBase Args { get; set; }
}

public class FileArgs : ArgsBase
{
    /// <summary>
    /// Lower-case property names are written as they stand, since the serializer options set no
    /// naming policy.
    /// </summary>
    public string path { get; set; }

    public string formatter { get; set; }

    public int retainedFileCountLimit { get; set; }

    public int fileSizeLimitBytes { get; set; }

    public bool rollOnFileSizeLimit { get; set; }
}

public class ConsoleArgs : ArgsBase
{
    public string theme { get; set; }

    public string outputTemplate { get; set; }

}
