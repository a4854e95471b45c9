/*
 * Reads a named manifest resource from the given assembly and returns its full text, rethrowing
 * any failure to get the stream with the resource and assembly names attached.
 */
using System.IO;
using System.Reflection;
using System;

namespace Gallerel.Plugin.Alarm.Email.Assemblies
{
    internal class EmbeddedResources
    {
        public static string GetXSLT(string xsltName, Assembly assembly)
        {
            // Disposing the stream here also ends the reader's use of it.
            using (Stream stream = GetStream(xsltName, assembly)) {
                StreamReader reader = new StreamReader(stream);
                return reader.ReadToEnd();
            }
        }

        private static Stream GetStream(string resourceName, Assembly assembly)
        {
            Stream stream = null;
            try {
                stream = assembly.GetManifestResourceStream(resourceName);
                // A missing resource yields null, so this call throws and is reported below.
                stream.Flush();
                return stream;
            }
            catch (Exception ex) {
                throw new Exception("Failed to get resource with name = '" + resourceName + "' from Assembly '" + assembly.GetName().ToString(), ex);
            }
        }
    }
}
