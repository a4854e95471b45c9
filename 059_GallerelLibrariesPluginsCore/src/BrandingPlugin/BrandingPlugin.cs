/*
 * Abstract base for branding plugins: subclasses give a GUID, name and version and return their
 * BrandingStyle from GetBrandingStyle.
 */
using Gallerel.Libraries.Plugins.Core.BrandingPlugin.Interfaces;
using Gallerel.Libraries.Plugins.Core.BrandingPlugin.Models;
using System;

namespace Gallerel.Libraries.Plugins.Core.BrandingPlugin
{
    public abstract class BrandingPlugin : IBrandingPlugin
    {
        public abstract Guid PluginGUID { get; }
        public abstract string Name { get; }
        public abstract string Version { get; }
        public abstract BrandingStyle GetBrandingStyle();
    }
}
