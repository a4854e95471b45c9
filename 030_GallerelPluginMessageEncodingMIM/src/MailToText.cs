using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Plugins.Core;

using MimeKit;

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Gallerel.Plugin.MessageEncoding.MIME
{
    /// <summary>
    /// MailToText represents the message encoding plug-in.
    /// </summary>
    public sealed class MailToText : MessageEncodingPlugin.MessageEncodingPluginConvert
    {
        /// <summary>
        /// Registration happens once per process and makes legacy code-page charsets resolvable by
        /// Encoding.GetEncoding below.
        /// </summary>
        static MailToText()
        {
            // If running on .Net Core, the default encoding is not includede so we need to add it
            // See https://docs.microsoft.com/en-us/dotnet/api/system.text.codepagesencodingprovider?view=netframework-4.7.2#Remarks
            // and https://docs.microsoft.com/en-us/dotnet/api/system.text.encoding.registerprovider
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Get the plug-in id GUID.
        /// </summary>
        public override Guid PluginGUID
        {
            get { return Guid.Parse("6A1C8404-C534-40DE-89D2-58E22CB47F22"); }
        }

        /// <summary>
        /// Gets the plug-in name.
        /// </summary>
        public override String Name
        {
            get { return "MIME Mail to Text"; }
        }

        /// <summary>
        /// Gets the plug-in description.
        /// </summary>
        public override String Description
        {
            get { return "Converts a encoded Base64 mail to readable text"; }
        }

        /// <summary>
        /// Gets the plug-in version number.
        /// </summary>
        public override String Version
        {
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion; }
        }

        /// <summary>
        /// Converts a MIME mail message into its body text
        /// </summary>
        /// <param name="data">The original data</param>
        /// <param name="encoding">The data encoding</param>
        public override MemoryStream Convert(MemoryStream data, out String encoding)
        {
            // Cancelled only when the parse has not finished within the one-second wait.
            var cancelSource = new CancellationTokenSource();

            encoding = "utf-8";
            // Written by the worker thread and copied to the out value only after a completed run.
            var internalEncoding = "utf-8";

            MemoryStream outData = null;
            try
            {
                // Parsing runs on a separate thread so a large or malformed mail cannot block the
                // caller beyond the join timeout.
                var convertThread = new Thread(() =>
                {
                    try
                    {
                        // Only a single-part text body is converted; multipart or non-text mail
                        // leaves outData null and the input is returned unchanged.
                        var message = MimeMessage.Load(data, cancelSource.Token);
                        // Source body
                        if (message.Body is TextPart tPart)
                        {
                            // Destination encoding
                            var outEncoding = Encoding.UTF8;

                            if (tPart.ContentType?.Charset != null)
                            {
                                try
                                {
                                    // An unknown charset throws, is swallowed, and leaves UTF-8
                                    // and the reported "utf-8" in place.
                                    outEncoding = Encoding.GetEncoding(tPart.ContentType.Charset);
                                    internalEncoding = tPart.ContentType.Charset;
                                }
                                catch { }
                            }

                            var mailMessage = tPart.GetText(outEncoding);

                            // Write mail body text
                            if (mailMessage != null)
                            {
                                outData = Strings.GenerateStreamFromString(mailMessage);
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Thread has been canceled.
                        System.Diagnostics.Trace.WriteLine("Operation was cancelled");
                    }
                    catch (FormatException)
                    {
                        // Not a MIME mail: outData stays null and the input is returned unchanged.
                        System.Diagnostics.Trace.WriteLine("The data is not a MIME mail");
                    }

                });

                convertThread.Start();

                // Join waits at most one second; on timeout the token is cancelled but the thread
                // is not awaited further.
                if (!convertThread.Join(TimeSpan.FromSeconds(1)))
                {
                    cancelSource.Cancel();
                }

                // After a timeout the original data and "utf-8" are returned even if the thread
                // later sets outData.
                if (!cancelSource.IsCancellationRequested)
                {
                    encoding = internalEncoding;
                    if (outData != null)
                    {
                        data = outData;
                    }
                }
            }
            catch { }

            // Rewound in every path, including when the input is returned unconverted, so the
            // caller reads from the start.
            data.Position = 0;

            // Return data...
            return data;
        }
    }
}
