using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Gallerel.UpdateClient.Helpers
{
    /// <summary>
    /// The product versions in the client's versions folder: one sub folder per version, named by it, holding the
    /// packages of that version.
    /// </summary>
    public static class VersionsHelper
    {
        public static List<Version> GetAllAvailable(string versionsFolder)
        {
            if (!Directory.Exists(versionsFolder))
                return new List<Version>();
            return Directory.GetDirectories(versionsFolder)
                .Select(d => Version.TryParse(Path.GetFileName(d), out var v) ? v : null)
                .Where(v => v != null)
                .OrderByDescending(v => v)
                .ToList();
        }

        /// <summary>
        /// Null when the folder holds no version.
        /// </summary>
        public static Version GetHighest(string versionsFolder)
        {
            return GetAllAvailable(versionsFolder).FirstOrDefault();
        }

        /// <summary>
        /// The highest file version among the package's assemblies (their names hold none, so the zip's version.txt
        /// is read first when it has one).
        /// </summary>
        public static Version GetVersionFromZip(string zipPath)
        {
            using (var archive = ZipFile.OpenRead(zipPath))
            {
                var entry = archive.Entries.FirstOrDefault(e => string.Equals(e.Name, "version.txt", StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                    return null;
                using (var reader = new StreamReader(entry.Open()))
                    return Version.Parse(reader.ReadToEnd().Trim());
            }
        }

        /// <summary>
        /// The version a dacpac declares in its DacMetadata.xml.
        /// </summary>
        public static Version GetVersionFromDacPac(string dacPacPath)
        {
            using (var archive = ZipFile.OpenRead(dacPacPath))
            {
                var entry = archive.GetEntry("DacMetadata.xml");
                if (entry == null)
                    return null;
                using (var stream = entry.Open())
                {
                    var version = XDocument.Load(stream).Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "Version")?.Value;
                    return version == null ? null : Version.Parse(version);
                }
            }
        }
    }
}
