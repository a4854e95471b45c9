/*
 * Builds a downloadable diagnostics package. It composes an info text with the given assembly's
 * name and version and the generation time, then zips every file in the DiagnosticsFiles folder
 * beside the application together with that text as info.txt. The resulting zip bytes are run
 * through GZip and returned in a Transfer; Compress and CopyTo are the stream helpers for that
 * last step.
 */
using System.IO.Compression;
using System.Text;

using Gallerel.Agent.Core.Abstractions;
using Gallerel.Agent.Core.Models;

namespace Gallerel.Agent.Core.Services;

public class DiagnosticsService : IDiagnosticsService
{
    public async Task<Transfer> GetDiagnosticFile(System.Type? executingDllType)
    {
        // Create info.txt string
        var stringBuilder = new StringBuilder();
        _ = stringBuilder.AppendLine("The Gallerel diagnostics files contain vital information that helps us solve problems; Attach this file in the case you need to contact our support at support@vendor.example");
        _ = stringBuilder.AppendLine();

        _ = stringBuilder.AppendLine("Assembly Information");
        _ = stringBuilder.AppendLine($"Name: {executingDllType.Assembly.GetName().Name}");
        _ = stringBuilder.AppendLine($"Version: {executingDllType.Assembly.GetName().Version}");
        _ = stringBuilder.AppendLine();
        _ = stringBuilder.AppendLine($"The system automatically generated this file on {DateTimeOffset.Now}");

        var diagnosticsFiles = Path.Combine(System.AppContext.BaseDirectory, "DiagnosticsFiles");
        if (!Directory.Exists(diagnosticsFiles))
        {
            // Creating the folder when missing means an empty install yields an archive holding
            // only info.txt.
            _ = Directory.CreateDirectory(diagnosticsFiles); // Create, if not exist.
        }


        byte[] binaryData;
        // The zip archive from FileHelper is compressed again with GZip; the returned bytes are
        // that GZip stream.
        using (var ms = Compress(FileHelper.DiagnosticsLogFilesZipStream(diagnosticsFiles, stringBuilder.ToString())))
        {
            binaryData = ms.ToArray();
        }

        // Nothing here runs asynchronously; the finished result is wrapped in a completed task.
        return await Task.FromResult(new Transfer
        {
            Name = $"Gallerel.diagnostic.log.json.zip",
            ContentType = "application/octet-stream",
            Size = binaryData.Length,
            Content = binaryData,
            Format = Core.Models.FileFormat.ZIP
        });
    }

    internal static MemoryStream Compress(Stream uncompressedStream)
    {
        var compressedStream = new MemoryStream();
        // Disposing the GZipStream writes its final block and also closes compressedStream;
        // MemoryStream.ToArray still works on a closed stream, which the caller relies on.
        using (var zipStream = new GZipStream(compressedStream, CompressionMode.Compress))
        {
            CopyTo(uncompressedStream, zipStream);
        }
        return compressedStream;
    }

    internal static void CopyTo(Stream source, Stream destination)
    {
        var buffer = new byte[4096]; // Adjust the buffer size as needed

        // Rewinding a seekable source first means a stream left at its end still gets copied in
        // full.
        if (source.CanSeek && source.Position != 0)
        {
            _ = source.Seek(0, SeekOrigin.Begin); // Reset the position to the beginning of the source stream
        }

        int bytesRead;
        while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
        {
            destination.Write(buffer, 0, bytesRead);
        }

        if (source.CanSeek && source.Position != 0)
        {
            source.Position = 0; // Reset the position to the beginning of the source stream after copying, so that it can be reusable.
        }

        // A GZipStream cannot seek, so for Compress this step is skipped.
        if (destination.CanSeek && destination.Position != 0)
        {
            destination.Position = 0; // Reset the position to the beginning of the destination stream
        }
    }
}
