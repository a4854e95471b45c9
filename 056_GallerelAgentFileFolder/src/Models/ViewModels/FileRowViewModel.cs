using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Agent.FileFolder.Models.ViewModels
{
    /// <summary>
    /// View model for a file row, containing all details about a file to be displayed.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FileRowViewModel
    {
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the modification date and time of the file as a formatted string.
        /// </summary>
        /// <remarks>The format of the returned string depends on the current implementation; consumers
        /// should parse or validate as needed for their application logic.</remarks>
        public string DateTime { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Duration between current date and time datetime.
        /// </summary>
        /// <remarks>The format of the returned string depends on the current implementation; consumers
        /// should parse or validate as needed for their application logic.</remarks>
        public string Duration { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the full path to the resource or location being monitored.
        /// </summary>
        public string FullPath { get; set; } = string.Empty;

        /// <summary>
        /// Gets the URL-encoded version of the full file path, for use in links.
        /// </summary>
        public string FullPathEncoded => Uri.EscapeDataString(FullPath);

        /// <summary>
        /// Gets or sets the size of the file, represented as a human-readable string.
        /// </summary>
        /// <remarks>The format of the returned string is intended for display purposes and may vary
        /// based on the underlying implementation.</remarks>
        public string Size { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the HTML string containing the icon for the file to be displayed.
        /// </summary>
        /// <remarks>The icon is typically represented as an HTML tag (such as an &lt;img&gt; or &lt;i&gt; element) or
        /// a string identifying an icon resource. The format of the returned value may vary depending on the
        /// implementation.</remarks>
        public string Icon { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the current state of the object.
        /// </summary>
        /// <remarks>The format and meaning of the state string may vary depending on the implementation.
        /// Consult the documentation for the containing type to interpret the value correctly.</remarks>
        public string State { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the server time as a formatted string.
        /// </summary>
        /// <remarks>The format of the returned string is dependent on the implementation of the type
        /// containing this property. Consult the documentation for the containing object to understand the specific
        /// format and time zone used.</remarks>
        public string ServerTime { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Local server time as a formatted string.
        /// </summary>
        /// <remarks>The format of the returned string is dependent on the implementation of the type
        /// containing this property. Consult the documentation for the containing object to understand the specific
        /// format and time zone used.</remarks>
        public string Time { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the UTC time as a formatted string.
        /// </summary>
        /// <remarks>The format of the returned string is dependent on the implementation of the type
        /// containing this property. Consult the documentation for the containing object to understand the specific
        /// format and time zone used.</remarks>
        public string TimeUtc { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the current status code of the item.
        /// </summary>
        /// <remarks>
        /// 0 Success
        /// 1 Warning
        /// 2 Error
        /// </remarks>
        public int StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the folder.
        /// </summary>
        public string Folder { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets applicationName and resourceName encoded in Base64, separated by a colon
        /// </summary>
        public string HideActions { get; set; } = string.Empty;
    }
}
