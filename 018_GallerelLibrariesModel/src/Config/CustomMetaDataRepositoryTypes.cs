using System;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Types of CustomMetaDataRepositories that you can add to your gallerel instance.
/// </summary>
[Flags]
public enum CustomMetaDataRepositoryTypes
{
    /// <summary>
    /// None.
    /// </summary>
    None = 0x0,

    /// <summary>
    /// Integrations.
    /// </summary>
    Integrations = 0x1,

    /// <summary>
    /// Services.
    /// </summary>
    Services = 0x2,

    /// <summary>
    /// MessageTypes.
    /// </summary>
    MessageTypes = 0x4,

    /// <summary>
    /// EndPoints.
    /// </summary>
    EndPoints = 0x8,

    /// <summary>
    /// Systems.
    /// </summary>
    Systems = 0x10,

    /// <summary>
    /// Contracts.
    /// </summary>
    Contracts = 0x20,

    /// <summary>
    /// Resources.
    /// </summary>
    Resources = 0x40,

    /// <summary>
    /// Articles.
    /// </summary>
    Articles = 0x80,

    /// <summary>
    /// BPMs.
    /// </summary>
    BPMs = 0x100,

    /// <summary>
    /// Domains.
    /// </summary>
    Domains = 0x200,

    /// <summary>
    /// Maps.
    /// </summary>
    Maps = 0x400,

    /// <summary>
    /// C4 Diagrams.
    /// </summary>
    C4Diagrams = 0x800,

    /// <summary>
    /// All.
    /// </summary>
    Mapify = 0x1000,
    All = 0xFFF,
    Users = 8192,
    C4DiagramSets = 16384,
    Environment = 32768
}
