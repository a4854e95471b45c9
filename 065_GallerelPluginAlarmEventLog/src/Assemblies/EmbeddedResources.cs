/*
 * Reads a named manifest resource from a given assembly and returns its whole text; any lookup
 * failure becomes an exception naming both the resource and the assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace Gallerel.Plugin.Alarm.EventLog.Assemblies
{
    internal class EmbeddedResources
    {
        internal static string GetLiquid(string xsltName, Assembly assembly)
        {
            using (var stream = GetStream(xsltName, assembly))
            {
                var streamReader = new StreamReader(stream);
                return streamReader.ReadToEnd();
            }
        }

        private static Stream GetStream(string resourceName, Assembly assembly)
        {
            try
            {
                // A name that matches no resource gives a null stream, so the Flush below throws
                // and the catch wraps it.
                var stream = assembly.GetManifestResourceStream(resourceName);
                stream.Flush();
                return stream;
            }
            catch (Exception exception)
            {
                throw new Exception($"Failed to get resource with name = '{resourceName}' from Assembly '{assembly.GetName()}'", exception);
            }
        }
    }
}
