using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Gallerel.Service.UpdateService.Helpers
{
    /// <summary>
    /// Packages and install folders: unpack an uploaded zip, back a folder up as a zip, take a web application
    /// offline while it is replaced.
    /// </summary>
    public static class FileHelper
    {
        private const string AppOffline = "app_offline.htm";

        /// <summary>
        /// Extracts every entry into the folder, overwriting files already there; an entry that would land
        /// outside the folder is refused.
        /// </summary>
        public static void UnpackZip(string zipPath, string targetFolder)
        {
            var root = Path.GetFullPath(targetFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);
            using (var archive = ZipFile.OpenRead(zipPath))
            {
                foreach (var entry in archive.Entries)
                {
                    var destination = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('\\', '/')));
                    if (!destination.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                        throw new IOException($"The entry '{entry.FullName}' is outside the target folder");
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(destination);
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    entry.ExtractToFile(destination, true);
                }
            }
        }

        /// <summary>
        /// Zips the folder to savePath/zipFilename; a missing folder gives no backup.
        /// </summary>
        public static void PackZip(string zipDirectory, string zipFilename, string savePath)
        {
            if (!Directory.Exists(zipDirectory))
                return;
            Directory.CreateDirectory(savePath);
            var zipPath = Path.Combine(savePath, zipFilename);
            if (File.Exists(zipPath))
                File.Delete(zipPath);
            ZipFile.CreateFromDirectory(zipDirectory, zipPath, CompressionLevel.Optimal, false);
        }

        public static string MakeFilenameValid(string filename)
        {
            return Path.GetInvalidFileNameChars().Aggregate(filename, (current, c) => current.Replace(c, '_'));
        }

        /// <summary>
        /// Deletes the binaries of the installed service before the new version is unpacked; the .config files and
        /// the logs stay. Answers the files removed.
        /// </summary>
        public static List<string> RemoveOldWindowsServiceFiles(string folder, string name, bool recursive, Version version)
        {
            return RemoveFiles(folder, recursive, ".exe", ".dll", ".pdb", ".xml");
        }

        /// <summary>
        /// Deletes the binaries and pages of the installed web application; Web.config and app_offline.htm stay.
        /// </summary>
        public static List<string> RemoveOldWebServiceFiles(string folder, string name, bool recursive, Version version)
        {
            return RemoveFiles(folder, recursive, ".dll", ".pdb", ".xml", ".js", ".css", ".cshtml", ".html", ".asax", ".svc", ".map");
        }

        private static List<string> RemoveFiles(string folder, bool recursive, params string[] extensions)
        {
            var removed = new List<string>();
            if (!Directory.Exists(folder))
                return removed;
            foreach (var file in Directory.GetFiles(folder, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                if (!extensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))
                    continue;
                File.Delete(file);
                removed.Add(file);
            }

            return removed;
        }

        /// <summary>
        /// IIS stops serving an application while app_offline.htm stands in its folder.
        /// </summary>
        public static void SetOffline(string folder)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, AppOffline), "<html><body>The application is being updated.</body></html>");
        }

        public static void SetOnline(string folder)
        {
            var file = Path.Combine(folder, AppOffline);
            if (File.Exists(file))
                File.Delete(file);
        }
    }
}
