/*
 * Reads HTML templates from a Templates folder beside the running executable, and packs diagnostic
 * log files into an in-memory zip archive. GenerateZipAsStream uses GetLogFiles to pick files in
 * the folder by name. It copies each file into its own archive entry, adds an info.txt entry
 * holding the caller's text, and rewinds the stream before returning it. The caller receives the
 * open MemoryStream and is responsible for disposing it.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Service.Helpers
{
    public static class FileHelper
    {
        internal static string LoadTemplate(string templateName)
        {
            // A null or empty name yields an empty string without any file lookup.
            if (string.IsNullOrEmpty(templateName))
                return string.Empty;

            // Example: templateName "Welcome" resolves to the executable's directory plus
            // Templates\Welcome.html; a missing file throws FileNotFoundException.
            var filePath = System.IO.Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), @"Templates", templateName + ".html");

            if (!System.IO.File.Exists(filePath))
                throw new FileNotFoundException($"Template {filePath} could not be found.");

            return System.IO.File.ReadAllText(filePath);
        }

        /// <summary>
        /// https://stackoverflow.com/questions/4146352/c-sharp-extract-files-into-zip-archive
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="infoText"></param>
        /// <returns></returns>
        public static Stream GenerateZipAsStream(string folderPath, string infoText)
        {
            var ms = new MemoryStream();
            // leaveOpen true keeps ms usable after the archive is disposed. Disposing the archive
            // writes its central directory, so the stream holds a complete zip only after this
            // block ends.
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                // Matches diagnostic.log.json and its rolled copies with one trailing digit, such
                // as diagnostic.log.json.3, ignoring case; a name ending in .10 does not match.
                var filesToZip = GetLogFiles(folderPath, @"^diagnostic\.log\.json(\.[0-9])?$");

                foreach (var fileToZip in filesToZip)
                {
                    var entry = zip.CreateEntry(fileToZip.Name);
                    // FileShare.ReadWrite lets a file be read while another writer still has it
                    // open.
                    using (var originalFileStream = new FileStream(fileToZip.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (var entryStream = entry.Open())
                        {
                            originalFileStream.CopyTo(entryStream);
                        }
                    }
                }

                using (var writer = new StreamWriter(zip.CreateEntry("info.txt").Open()))
                {
                    writer.Write(infoText);
                }
            }
            // Rewinds so the caller reads from the first byte rather than from the end of the
            // written data.
            ms.Position = 0;

            return ms;
        }

        static List<FileInfo> GetLogFiles(string folderPath, string regExFilter)
        {
            var result = new List<FileInfo>();
            var directory = new DirectoryInfo(folderPath);
            // Scans only the top level of the folder; a missing folder throws.
            foreach (var file in directory.GetFiles())
            {
                if (Regex.IsMatch(file.Name, regExFilter, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace))
                    result.Add(file);
            }

            return result;
        }
    }
}
