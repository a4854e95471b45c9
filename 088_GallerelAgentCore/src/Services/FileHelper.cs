/*
 * Helpers for the agent's files: one reads an HTML template stored beside the executable, the
 * other packs a folder's files plus an info text into an in-memory zip archive, returned rewound
 * for reading.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Text;

using Gallerel.Agent.Core.Abstractions;

namespace Gallerel.Agent.Core.Services;

internal static class FileHelper
{
    internal static string LoadTemplate(string templateName)
    {
        // A null or empty name returns an empty string without touching the disk.
        if (string.IsNullOrEmpty(templateName))
        {
            return string.Empty;
        }

        var path = Process.GetCurrentProcess().MainModule?.FileName;
        var exeDir = Path.GetDirectoryName(path);

        if (string.IsNullOrWhiteSpace(exeDir))
        {
            throw new DirectoryNotFoundException("Could not find the path to the executable " + path);
        }

        // Example: "Welcome" resolves to <exe folder>/Templates/Welcome.html; a missing file
        // throws FileNotFoundException.
        var filePath = Path.Combine(exeDir, "Templates", templateName + ".html");
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("Template " + filePath + " could not be found.");
        }

        return File.ReadAllText(filePath);
    }

    internal static MemoryStream DiagnosticsLogFilesZipStream(string folderPath, string infoText)
    {
        // Only files directly in the folder are included; subfolders are not searched.
        FileInfo[] files = new DirectoryInfo(folderPath).GetFiles();

        var memoryStream = new MemoryStream();
        // leaveOpen keeps memoryStream usable after the archive is disposed, which is when the zip
        // central directory is written.
        using (ZipArchive archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var file in files)
            {
                using var entryStream = archive.CreateEntry(file.Name, CompressionLevel.Optimal).Open();
                // FileShare.ReadWrite lets the logs be read while a logger still has them open for
                // writing.
                using var fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                fileStream.CopyTo(entryStream);
            }

            // Incorporate creation of info.txt file
            using var entryStreamInfoTxt = archive.CreateEntry("info.txt", CompressionLevel.Optimal).Open();
            using var fileStreamInfoTxt = new MemoryStream(Encoding.UTF8.GetBytes(infoText));
            fileStreamInfoTxt.CopyTo(entryStreamInfoTxt);
        }

        memoryStream.Position = 0;

        return memoryStream;
    }
}
