/*
 * Renders a stored message body through a stylesheet template, using Liquid or XSLT according to
 * the stylesheet's template type, and turns failures into a small exception hierarchy.
 * TransformMessage first sorts the content into XML, JSON or other by sniffing its bytes. Liquid
 * templates then get either the parsed JSON object or the raw text under "data". XSLT templates
 * get the body, wrapped in a string element when it is not XML. The ContentResult overload
 * rewrites the result's content and then sets its content type, from the RenderAsHTML flag for
 * Liquid or from the template's output element for XSLT.
 */
using DotLiquid;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.MIME;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.StaticLoggerFactory;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;

namespace Gallerel.Libraries.AspNetCore.Helpers
{
    /// <summary>
    /// Holds no mutable static state; the only shared field is the read-only Liquid culture, and
    /// every transform creates its own regex, compiler and writers.
    /// </summary>
    public static class StylesheetMessageTransformationHelper
    {
        /// <summary>
        /// Invariant culture for Liquid rendering: date filters (e.g. <c>"%R"</c>) must be deterministic regardless of the host machine's ambient culture.
        /// </summary>
        public static readonly IFormatProvider LiquidFormatProvider = CreateLiquidCulture();

        /// <summary>
        /// Thrown in place of the raw XSLT error when a stylesheet uses msxsl:script, because
        /// TransformMessageXslt always compiles with scripts disabled.
        /// </summary>
        public const string XsltScriptNotSupportedMessage = "Error transforming message with Stylesheet: it calls a script (msxsl:script), and scripts in XSLT Stylesheets can't run in Gallerel 7. Use the built-in functions instead, or remove the script from the Stylesheet.";

        /// <summary>
        /// Classifies by sniffing the stream with ContentType.Get rather than trusting a declared
        /// type; both text/xml and text/html count as XML, so an HTML body reaches XSLT without the
        /// string wrapper.
        /// </summary>
        public static IsProbably GetIsProbably(MemoryStream stream)
        {
            var contentType = ContentType.Get(stream, true);

            if (Strings.Compare(contentType, "text/xml")
               || Strings.Compare(contentType, "text/html"))
            {
                return IsProbably.XML;
            }

            if (Strings.Compare(contentType, "application/json"))
            {
                return IsProbably.JSON;
            }

            return IsProbably.Other;
        }

        /// <summary>
        /// Transform content (from file or database)
        /// </summary>
        /// <param name="content">
        ///     from file or database
        /// </param>
        /// <param name="isProbably">
        ///     Kind of the content; detected from the content when not given.
        /// </param>
        public static string TransformMessage(Stylesheet stylesheet, string content, bool scriptsEnabled, IsProbably? isProbably = null)
        {
            // To not override input values.
            if (isProbably == null)
                isProbably = GetIsProbably(new MemoryStream(Encoding.UTF8.GetBytes(content ?? "")));

            // The ContentIsJson flag alone is not enough: the content must also sniff as JSON, so
            // a JSON-configured stylesheet given plain text still renders, with the text exposed
            // under data instead of failing to parse.
            if (stylesheet.TemplateType == StylesheetTemplateType.Liquid)
            {
                if (stylesheet.ContentIsJson && isProbably.GetValueOrDefault() == IsProbably.JSON)
                {
                    return TransformMessageLiquid(stylesheet.Template, content, scriptsEnabled, contentIsJson: true);
                }

                return TransformMessageLiquid(stylesheet.Template, content, scriptsEnabled, contentIsJson: false);
            }

            // The message needs to be enquoted to be a valid xml document
            if (isProbably.GetValueOrDefault() != IsProbably.XML)
                content = "<string>" + System.Security.SecurityElement.Escape(content) + "</string>";

            // Non-XML content has been wrapped above, e.g. hello becomes <string>hello</string>,
            // so the transform always sees a single root element.
            return TransformMessageXslt(stylesheet.Template, content);
        }

        /// <summary>
        /// The kind is sniffed once here from the original content and passed on, so the inner
        /// TransformMessage call does not sniff a second time.
        /// </summary>
        public static void TransformMessage(Stylesheet stylesheet, ContentResult cr, bool scriptsEnabled, IsProbably? isProbably = null)
        {
            if (isProbably == null)
                isProbably = GetIsProbably(new MemoryStream(Encoding.UTF8.GetBytes(cr.Content ?? "")));

            cr.Content = TransformMessage(stylesheet, cr.Content, scriptsEnabled, isProbably);

            if (stylesheet.TemplateType == StylesheetTemplateType.Liquid)
            {
                // Liquid output declares no media type, so the stylesheet's RenderAsHTML flag
                // chooses between HTML and plain text.
                cr.ContentType = stylesheet.RenderAsHTML ? "text/html" : "text/plain";
                return;
            }

            // For XSLT, the content type is read from the template's output element and falls back
            // to text/html.
            cr.ContentType = GetXMLContentType(stylesheet.Template);
        }

        /// <summary>
        /// Clones the invariant culture and fixes date patterns to year-month-day and time patterns
        /// to 24-hour clock forms. It is returned read-only so callers cannot change the shared
        /// static instance.
        /// </summary>
        private static CultureInfo CreateLiquidCulture()
        {
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
            culture.DateTimeFormat.LongDatePattern = "yyyy-MM-dd";
            culture.DateTimeFormat.ShortTimePattern = "HH:mm";
            culture.DateTimeFormat.LongTimePattern = "HH:mm:ss";
            culture.DateTimeFormat.FullDateTimePattern = "yyyy-MM-dd HH:mm:ss";
            return CultureInfo.ReadOnly(culture);
        }

        private static string TransformMessageLiquid(string template, string content, bool stylesheetScriptsEnabled, bool contentIsJson)
        {
            string original;
            // When scripts are disabled, the loop removes everything from a <script opening to a
            // </script> closing until the template stops changing. Singleline lets a match span
            // newlines, IgnoreCase matches the tags in any letter case, and the lazy .*? ends each
            // match at the nearest closing tag.
            if (!stylesheetScriptsEnabled)
            {            // Remove script tags

                var regex = new Regex("<script.*?</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                do
                {
                    original = template;
                    template = regex.Replace(template, "");
                } while (original != template);
            }

            string result;
            try
            {
                var liquid = Template.Parse(template);

                if (contentIsJson)
                {
                    // JSON is deserialized into an ExpandoObject so nested objects become
                    // dictionaries, and its top-level properties become Liquid variables directly,
                    // e.g. {"id":5} is read in the template as id. A JsonSerializationException
                    // raised here is reported below as an unsupported array.
                    var msg = Hash.FromDictionary(new Dictionary<string, object>(JsonConvert.DeserializeObject<ExpandoObject>(content, new ExpandoObjectConverter())));
                    result = liquid.Render(msg, LiquidFormatProvider);

                }
                else
                {
                    // Non-JSON content is exposed as a single string variable named data.
                    var msg = Hash.FromDictionary(new Dictionary<string, object> { { "data", content } });
                    result = liquid.Render(msg, LiquidFormatProvider);
                }
            }
            catch (JsonReaderException ex)
            {
                // The catch clauses must stay in this order. The two JSON-specific exceptions
                // carry a line and position, which are copied onto the body exception. Any other
                // failure, including Liquid parse or render errors, becomes a body exception with
                // no position.
                throw new TransformMessageBodyException("The content was not a valid json object", ex) { LineNumber = ex.LineNumber, LinePosition = ex.LinePosition };
            }
            catch (JsonSerializationException ex)
            {
                throw new TransformMessageBodyException("Arrays are not supported; wrap the array in an object!", ex) { LineNumber = ex.LineNumber, LinePosition = ex.LinePosition };
            }
            catch (Exception ex)
            {
                throw new TransformMessageBodyException("An unknown error occurred", ex);
            }

            return result;
        }

        /// <summary>
        /// Compiles the template, checks that the body parses as XML, then runs the transform with
        /// an extension object that stylesheets reach under the namespace ext:XsltExtensionHelper.
        /// </summary>
        private static string TransformMessageXslt(string template, string body)
        {
            // DTDs are ignored rather than processed, for both the template reader and the body
            // reader.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };

            using var reader = XmlReader.Create(new StringReader(template), readerSettings);
            using var bodyReader = XmlReader.Create(new StringReader(body), readerSettings);
            using var sw = new StringWriter();
            // The XML declaration is omitted, so the output begins directly with the transformed
            // content.
            using var writer = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true });

            // Disable scripts by default
            // https://learn.microsoft.com/en-us/dotnet/standard/data/xml/script-in-xsl-stylesheets
            var settings = new XsltSettings { EnableScript = false };
            // Scripts are always off here whatever the caller's scriptsEnabled flag says, because
            // that flag is only passed to the Liquid path.
            var xslt = new XslCompiledTransform();

            try
            {
                xslt.Load(reader, settings, null);
            }
            catch (XsltException ex)
            {
                // Compile errors become stylesheet exceptions with a position, so callers can tell
                // them apart from body errors.
                throw new TransformMessageStylesheetException("Error reading stylesheet", ex) { LineNumber = ex.LineNumber, LinePosition = ex.LinePosition };
            }

            try
            {
                // The body is parsed into a throwaway document only to turn malformed XML into a
                // body exception with a position before the transform starts.
                new XmlDocument().LoadXml(body); //Compatibility: handle broken XML documents
            }
            catch (XmlException ex)
            {
                throw new TransformMessageBodyException("Error reading body", ex) { LineNumber = ex.LineNumber, LinePosition = ex.LinePosition };
            }
            var helperExtensions = new XsltExtensionHelper();
            var arguments = new XsltArgumentList();
            arguments.AddExtensionObject("ext:XsltExtensionHelper", helperExtensions);
            try
            {
                xslt.Transform(bodyReader, arguments, writer);
            }
            catch (XsltException ex)
            {
                // Script use is recognised by matching the framework's error text; in that case
                // only the script-not-supported message is thrown, with no inner exception.
                if (ex.Message.IndexOf("Execution of scripts was prohibited. Use the XsltSettings.EnableScript property to enable it") > -1)
                {
                    throw new TransformMessageException(XsltScriptNotSupportedMessage);
                }

                throw new TransformMessageException("Error transforming message with Stylesheet", ex);
            }
            catch (Exception ex)
            {
                // Any other failure during the transform, such as one from the extension object,
                // is wrapped the same way.
                throw new TransformMessageException("Error transforming message with Stylesheet", ex);
            }

            return sw.ToString();
        }

        /// <summary>
        /// Scans the template for the first element whose local name is output; its namespace is
        /// not checked. A media-type attribute wins. Otherwise the method attribute maps html, xml
        /// and text to a content type. An output element with no media-type and a missing or
        /// unknown method is passed over, and scanning goes on.
        /// </summary>
        private static string GetXMLContentType(string template)
        {
            try
            {
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
                using var reader = XmlReader.Create(new StringReader(template), readerSettings);
                // MoveToContent lands on the root element and Read steps past it, so the root
                // element itself is never tested.
                reader.MoveToContent();
                reader.Read();
                while (!reader.EOF && reader.ReadState == ReadState.Interactive)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName.Equals("output"))
                    {
                        var mediaType = reader.GetAttribute("media-type");
                        if (!string.IsNullOrWhiteSpace(mediaType))
                        {
                            return mediaType;
                        }

                        var method = reader.GetAttribute("method");
                        if (string.IsNullOrWhiteSpace(method))
                        {
                            reader.Read();
                            continue;
                        }

                        if (Strings.Compare(method, "html"))
                        {
                            return "text/html";
                        }

                        if (Strings.Compare(method, "xml"))
                        {
                            return "text/xml";
                        }

                        if (Strings.Compare(method, "text"))
                        {
                            return "text/plain";
                        }
                    }

                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Read errors are logged and fall through to the text/html default instead of
                // failing the response.
                GallerelLoggerFactory.CreateLogger(typeof(StylesheetMessageTransformationHelper)).LogWarning(ex, "Could not get http content-type from stylesheet output attributes, will use default text/html");
            }

            // Default when no output element gives a usable type, e.g. an output element that sets
            // only indent.
            return "text/html";
        }
    }

    /// <summary>
    /// Base for all transformation failures, so callers can catch a single type; the subclasses add
    /// a line and position for stylesheet and body errors.
    /// </summary>
    public class TransformMessageException : Exception
    {
        public TransformMessageException()
        {
        }

        public TransformMessageException(string message) : base(message)
        {
        }

        public TransformMessageException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Raised when the XSLT template cannot be compiled; LineNumber and LinePosition stay zero
    /// unless they are set from the source exception.
    /// </summary>
    public class TransformMessageStylesheetException : TransformMessageException
    {
        public int LineNumber { get; set; }
        public int LinePosition { get; set; }

        public TransformMessageStylesheetException()
        {
        }

        public TransformMessageStylesheetException(string message) : base(message)
        {
        }

        public TransformMessageStylesheetException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Raised when the body cannot be read as XML or JSON, or when Liquid rendering fails;
    /// positions stay zero when the source exception had none.
    /// </summary>
    public class TransformMessageBodyException : TransformMessageException
    {
        public int LineNumber { get; set; }
        public int LinePosition { get; set; }

        public TransformMessageBodyException()
        {
        }

        public TransformMessageBodyException(string message) : base(message)
        {
        }

        public TransformMessageBodyException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
