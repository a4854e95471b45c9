using Gallerel.Libraries.Plugins.Core;

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Gallerel.Plugin.MessageEncoding.MIME
{
    /// <summary>
    /// Base64Decode represents the message encoding plug-in.
    /// </summary>
    public sealed class Base64Decode : MessageEncodingPlugin.MessageEncodingPluginConvert
    {
        /// <summary>
        /// Get the plug-in identity GUID.
        /// </summary>
        public override Guid PluginGUID
        {
            get { return Guid.Parse("10CDA93A-CC22-4134-A28F-61806A791354"); }
        }

        /// <summary>
        /// Gets the plug-in name.
        /// </summary>
        public override String Name
        {
            get { return "Base64 Decode"; }
        }

        /// <summary>
        /// Gets the plug-in description.
        /// </summary>
        public override String Description
        {
            get { return "Converts encoded Base64 text into a string"; }
        }

        /// <summary>
        /// Gets the plug-in version number.
        /// </summary>
        public override String Version
        {
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion; }
        }

        /// <summary>
        /// Converts Base64 encoded text back into the original data
        /// </summary>
        /// <param name="data">The original data</param>
        /// <param name="encoding">The data encoding</param>
        public override MemoryStream Convert(MemoryStream data, out String encoding)
        {
            // Initiate out values
            encoding = "utf-8";

            // IgnoreWhiteSpaces lets line breaks and spaces in logged Base64 pass; any other
            // invalid character still makes the read throw a FormatException to the caller.
            using var base64Transform = new FromBase64Transform(FromBase64TransformMode.IgnoreWhiteSpaces);
            // Reading pulls from the current position of data, so the caller must rewind it first;
            // disposing the CryptoStream also disposes data.
            using var cryptoStream = new CryptoStream(data, base64Transform, CryptoStreamMode.Read);

            // Left undisposed because ownership passes to the caller as the return value.
            MemoryStream outstream = new();

            cryptoStream.CopyTo(outstream);

            // Rewound so the caller reads the decoded bytes from the start; for example "SGk="
            // yields two bytes at position 0.
            outstream.Position = 0;

            return outstream; ;
        }
    }
}
