using Gallerel.Libraries.Plugins.Core.BrandingPlugin.Models;
using System;

namespace Gallerel.Libraries.Plugins.Core.BrandingPlugin.Interfaces;

/// <summary>
/// Interface for implementing a branding plugin that can be discovered by the Gallerel Management Application.
/// </summary>
public interface IBrandingPlugin
{
    /// <summary>
    /// Gets the GUID that uniquely identifies the BrandingPlugin type.
    /// </summary>
    /// <value>The GUID that uniquely identifies the BrandingPlugin type</value>
    Guid PluginGUID { get; }

    /// <summary>
    /// Gets the name of the BrandingPlugin.
    /// </summary>
    /// <value>The name of the BrandingPlugin</value>
    string Name { get; }

    /// <summary>
    /// Gets the version number for the BrandingPlugin.
    /// </summary>
    /// <value>The version number for the BrandingPlugin</value>
    string Version { get; }

    /// <summary>
    /// Gets the current branding style.
    /// </summary>
    /// <returns>The current branding style</returns>
    BrandingStyle GetBrandingStyle();
}
