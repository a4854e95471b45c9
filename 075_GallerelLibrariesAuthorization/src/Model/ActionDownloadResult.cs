/*
 * Plain holder for a file download: the bytes in a memory stream, extra headers, content type and
 * file name, all optional.
 */
using System.Collections.Generic;
using System.IO;

namespace Gallerel.Libraries.Authorization.Model
{
    /// <summary>
    /// Helper class for IActionResult. 
    /// </summary>
    public class ActionDownloadResult
    {
        public MemoryStream? Content { get; set; }
        public Dictionary<string, string>? Headers { get; set; }
        public string? ContentType { get; set; }
        public string? Filename { get; set; }
    }
}
