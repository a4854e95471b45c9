using Gallerel.Libraries.Plugins.Core;

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Gallerel.Plugin.MessageEncoding.MIME
{
    /// <summary>
    /// Base64Encode represents the message encoding plug-in.
    /// </summary>
    public sealed class Base64Encode : MessageEncodingPlugin.MessageEncodingPluginConvert
    {
        /// <summary>
        /// Get the plug-in identity GUID.
        /// </summary>
        public override Guid PluginGUID
        {
            get { return Guid.Parse("10CDA93A-CC22-4134-A28F-61806A791355"); }
        }

        /// <summary>
        /// Gets the plug-in name.
        /// </summary>
        public override String Name
        {
            get { return "Base64 Encode"; }
        }

        /// <summary>
        /// Gets the plug-in description.
        /// </summary>
        public override String Description
        {
            get { return "Converts the text into encoded Base64 string"; }
        }

        /// <summary>
        /// Gets the plug-in version number.
        /// </summary>
        public override String Version
        {
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion; }
        }

        /// <summary>
        /// Converts the message into Base64 encoded text
        /// </summary>
        /// <param name="data">The original data</param>
        /// <param name="encoding">The data encoding</param>
        public override MemoryStream Convert(MemoryStream data, out String encoding)
        {
            // Initiate out values
            encoding = "utf-8";

            // Every three input bytes become four output characters, with "=" padding on the last
            // block, so five bytes give eight characters.
            using var base64Transform = new ToBase64Transform();
            // Encodes from the current position of data; disposing this stream also disposes data.
            using var cryptoStream = new CryptoStream(data, base64Transform, CryptoStreamMode.Read);

            MemoryStream outstream = new();

            // CopyTo reads to the end, which flushes the final partial block with its padding.
            cryptoStream.CopyTo(outstream);

            // Rewound so the caller reads the Base64 text from the start; the caller owns and
            // disposes the returned stream.
            outstream.Position = 0;

            return outstream; ;
        }
    }
}
