using System.IO.Compression;
using System.Reflection;
using System.Text;

using Microsoft.Extensions.Hosting;

using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Diagnostics;

namespace Gallerel.Libraries.Agent.Services;

/// <summary>
/// Zips the files of the agent's DiagnosticsFiles folder (where the Serilog File sink writes) with an
/// info.txt. The zip is gzipped once more, as the Web API gunzips the transfer before handing it on.
/// </summary>
public class DiagnosticsService(IHostEnvironment environment) : IDiagnosticsService
{
    public Task<Transfer> GetDiagnosticFile()
    {
        var assemblyName = Assembly.GetEntryAssembly()?.GetName();
        var info = new StringBuilder()
            .AppendLine("The Gallerel diagnostics files contain vital information that helps us solve problems; Attach this file in the case you need to contact our support at support@vendor.example")
            .AppendLine()
            .AppendLine("Assembly Information")
            .AppendLine($"Name: {assemblyName?.Name}")
            .AppendLine($"Version: {assemblyName?.Version}")
            .AppendLine()
            .AppendLine($"The system automatically generated this file on {DateTimeOffset.Now}");

        var folder = Directory.CreateDirectory(Path.Combine(environment.ContentRootPath, "DiagnosticsFiles"));

        var compressed = new MemoryStream();
        using (var gzip = new GZipStream(compressed, CompressionMode.Compress))
        using (var archive = new ZipArchive(gzip, ZipArchiveMode.Create))
        {
            // Only top-level files; ReadWrite sharing reads the log file the logger still holds open.
            foreach (var file in folder.GetFiles())
            {
                using var entryStream = archive.CreateEntry(file.Name, CompressionLevel.Optimal).Open();
                using var fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                fileStream.CopyTo(entryStream);
            }

            using var infoStream = archive.CreateEntry("info.txt", CompressionLevel.Optimal).Open();
            infoStream.Write(Encoding.UTF8.GetBytes(info.ToString()));
        }

        var binaryData = compressed.ToArray();
        return Task.FromResult(new Transfer
        {
            Name = "Gallerel.diagnostic.log.json.zip",
            ContentType = "application/octet-stream",
            Size = binaryData.Length,
            Content = binaryData,
            Format = FileFormat.ZIP
        });
    }
}
