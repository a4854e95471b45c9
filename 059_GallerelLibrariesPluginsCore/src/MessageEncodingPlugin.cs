using System;
using System.IO;

namespace Gallerel.Libraries.Plugins.Core
{
    /// <summary>
    /// Holds the base of the message encoding plugins, which 030 names as
    /// MessageEncodingPlugin.MessageEncodingPluginConvert.
    /// </summary>
    public static class MessageEncodingPlugin
    {
        /// <summary>
        /// Base for plugins that convert a message body and report the encoding of the result.
        /// </summary>
        public abstract class MessageEncodingPluginConvert
        {
            public abstract Guid PluginGUID { get; }
            public abstract string Name { get; }
            public abstract string Description { get; }
            public abstract string Version { get; }
            public abstract MemoryStream Convert(MemoryStream data, out string encoding);
        }
    }
}
