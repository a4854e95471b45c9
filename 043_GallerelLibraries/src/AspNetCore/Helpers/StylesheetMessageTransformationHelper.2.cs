/*
 * Runs a stylesheet over a message body and, for controller results, sets the matching content
 * type. The body is first sniffed as XML, JSON or other. Liquid templates render through
 * DotLiquid, taking either the parsed JSON object or the raw text as input. XSLT templates run
 * through XslCompiledTransform, and non-XML bodies are first wrapped in an escaped string element.
 * Script blocks are stripped or disabled unless scripts are enabled. Failures surface as the
 * TransformMessage exception types, carrying line and position where the parser reports them.
 */
using DotLiquid;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.MIME;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;

namespace Gallerel.Libraries.AspNetCore.Helpers;

public static class StylesheetMessageTransformationHelper
{
    public static IsProbably GetIsProbably(MemoryStream stream)
    {
        // MIME sniffing decides the branch: text/xml and text/html both count as XML,
        // application/json counts as JSON, and anything else is Other.
        var mimeType = ContentType.Get(stream, true);

        if (mimeType.Compare("text/xml") || mimeType.Compare("text/html"))
        {
            return IsProbably.XML;
        }

        if (mimeType.Compare("application/json"))
        {
            return IsProbably.JSON;
        }

        return IsProbably.Other;
    }

    /// <summary>
    /// Transforms the message.
    /// </summary>
    /// <param name="stylesheet"></param>
    /// <param name="content"></param>
    /// <param name="scriptsEnabled"></param>
    /// <param name="isProbably"></param>
    /// <returns></returns>
    /// <exception cref="TransformMessageStylesheetException"></exception>
    public static string TransformMessage(Stylesheet stylesheet, string content, bool scriptsEnabled, IsProbably? isProbably = null)
    {
        // Let's find out what we got for Content.
        isProbably ??= GetIsProbably(new MemoryStream(Encoding.UTF8.GetBytes(content ?? "")));

        // Treat as Liquid Template
        if (stylesheet.TemplateType == StylesheetTemplateType.Liquid)
        {
            // JSON is parsed into template variables only when the stylesheet opts in and the body
            // also sniffs as JSON; otherwise the raw text is handed over.
            var contentIsJson = stylesheet.ContentIsJson && isProbably == IsProbably.JSON;
            content = TransformMessageLiquid(stylesheet.Template, content, scriptsEnabled, contentIsJson);
        }
        else
        {
            // Treat as XSLT Template
            if (isProbably != IsProbably.XML)
            {
                // Escaping turns arbitrary text into a valid XML document for the XSLT. For
                // example, 'a<b' becomes '<string>a&lt;b</string>', so the stylesheet matches on a
                // string element.
                content = "<string>" + System.Security.SecurityElement.Escape(content) + "</string>";
            }

            content = TransformMessageXslt(stylesheet.Template, content, scriptsEnabled);
        }

        return content;
    }

    public static void TransformMessage(Stylesheet stylesheet, ContentResult cr, bool scriptsEnabled, IsProbably? isProbably = null)
    {
        // Let's find out what we got for Content.
        isProbably ??= GetIsProbably(new MemoryStream(Encoding.UTF8.GetBytes(cr.Content ?? "")));

        // The sniffed kind is passed on, so the string overload does not sniff the body a second
        // time.
        cr.Content = TransformMessage(
            stylesheet,
            cr.Content,
            scriptsEnabled,
            isProbably);

        // Set Content Type
        if (stylesheet.TemplateType == StylesheetTemplateType.Liquid)
        {
            // RenderAsHTML must be exactly true to give text/html; anything else gives text/plain.
            cr.ContentType = stylesheet.RenderAsHTML == true ? "text/html" : "text/plain";
        }
        else
        {
            // XSLT output type comes from the stylesheet's own output element.
            cr.ContentType = GetXMLContentType(stylesheet.Template);
        }

    }

    private static string TransformMessageLiquid(string template, string content, bool stylesheetScriptsEnabled, bool contentIsJson)
    {
        // With scripts disabled, script blocks are cut from the template before parsing. The match
        // runs across line breaks and ignores case.
        if (!stylesheetScriptsEnabled)
        {
            // Exclude all script tag sections from Liquid Template
            Regex rx = new("<script.*?</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

            string template_old;
            // Removal repeats until nothing changes, because one pass can join fragments into a
            // new block. Example: '<scr<script></script>ipt>x</script>' becomes
            // '<script>x</script>' after the first pass and empty after the second.
            do
            {
                template_old = template;
                template = rx.Replace(template, "");
            } while (template_old != template);
        }

        // Treat as Liquid
        try
        {
            // Parse Template
            var tmp = Template.Parse(template);

            // Create Hash 
            Hash hash;

            if (contentIsJson)
            {
                var expConverter = new ExpandoObjectConverter();

                // Top-level JSON properties become Liquid variables through the ExpandoObject
                // dictionary, and nested objects stay as expando values.
                dynamic? jsondynamic = JsonConvert.DeserializeObject<ExpandoObject>(content, expConverter);
                hash = Hash.FromDictionary(new Dictionary<string, object>(jsondynamic));
            }
            else
            {
                // Non-JSON bodies, and JSON when the stylesheet does not opt in, reach the
                // template as the single variable data.
                hash = Hash.FromDictionary(new Dictionary<string, object>
                    {
                        {"data", content}
                    });
            }

            // Render
            return tmp.Render(hash);
        }
        catch (JsonReaderException jre)
        {
            // Line and position are copied from the JSON reader so callers can point at the bad
            // spot in the body.
            throw new TransformMessageBodyException("The content was not a valid json object", jre)
            {
                LineNumber = jre.LineNumber,
                LinePosition = jre.LinePosition,
            };
        }
        catch (JsonSerializationException jse)
        {
            throw new TransformMessageBodyException("Arrays are not supported; wrap the array in an object!", jse)
            {
                LineNumber = jse.LineNumber,
                LinePosition = jse.LinePosition,
            };
        }
        catch (Exception ex)
        {
            // Anything else, including a template DotLiquid cannot parse, is reported as a body
            // error without a position.
            throw new TransformMessageBodyException("An unknown error occurred", ex);
        }
    }

    private static string TransformMessageXslt(string template, string body, bool stylesheetScriptsEnabled)
    {
        // DTDs in the stylesheet or the body are skipped rather than processed; the same settings
        // serve both readers.
        var xmlReaderSettings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Ignore
        };

        using (XmlReader reader = XmlReader.Create(
                        new StringReader(template),
                        xmlReaderSettings))
        {
            using (XmlReader br = XmlReader.Create(
                            new StringReader(body),
                            xmlReaderSettings))
            {
                using var sw = new StringWriter();

                using (var writer = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    // EnableScript decides whether script blocks in the stylesheet may run. The
                    // document() function stays off under these settings.
                    var xsltSettings = new XsltSettings
                    {
                        EnableScript = stylesheetScriptsEnabled
                    };

                    var xslt = new XslCompiledTransform();

                    try
                    {
                        // A null resolver leaves external resources unresolved, so the stylesheet
                        // cannot pull in other files through import or include.
                        xslt.Load(reader, xsltSettings, null);
                    }
                    catch (XsltException xe)
                    {
                        throw new TransformMessageStylesheetException("Error reading stylesheet", xe)
                        {
                            LineNumber = xe.LineNumber,
                            LinePosition = xe.LinePosition,
                        };
                    }

                    try
                    {
                        var doc = new XmlDocument();
                        // The body is parsed once on its own before the transform. Malformed input
                        // is then reported as a body error with a position, kept apart from
                        // stylesheet and runtime failures.
                        doc.LoadXml(body);
                    }
                    catch (System.Xml.XmlException xe)
                    {
                        throw new TransformMessageBodyException("Error reading body", xe)
                        {
                            LineNumber = xe.LineNumber,
                            LinePosition = xe.LinePosition,
                        };
                    }

                    XsltExtensionHelper ext = new XsltExtensionHelper();

                    var args = new XsltArgumentList();
                    // Stylesheets that bind a prefix to the namespace URI ext:XsltExtensionHelper
                    // can call the helper's public methods, such as datenow or editSearchApiUrl,
                    // from XPath.
                    args.AddExtensionObject("ext:XsltExtensionHelper", ext);

                    try
                    {
                        xslt.Transform(br, args, writer);
                    }
                    catch (XsltException ex)
                    {
                        // Adjust throwable for scripts are not allowed; make the error message a bit friendlier
                        if (ex.Message.IndexOf("Execution of scripts was prohibited. Use the XsltSettings.EnableScript property to enable it") > -1)
                            throw new TransformMessageException("Error transforming message with Stylesheet, it contains scripts and scripts are not allowed. Ask a system administrator to set system parameter StylesheetScriptsEnabled=true or remove the scripts from the Stylesheet.");

                        throw new TransformMessageException("Error transforming message with Stylesheet", ex);
                    }
                    catch (Exception ex)
                    {
                        throw new TransformMessageException("Error transforming message with Stylesheet", ex);
                    }
                }

                // The result is read only after the XmlWriter's using block ends, by which point
                // the writer has been disposed and flushed into sw.
                return sw.ToString();
            }


        }
    }

    /// <summary>
    // GetXMLContentType
    /// </summary>
    /// <returns></returns>
    private static string GetXMLContentType(string template)
    {
        // Try to return proper http header content-type. Adjust based on output settings from stylesheet template language
        // https://www.saxonica.com/html/documentation11/functions/output/output-property.html
        // Uses the media type
        try
        {
            var xmlReaderSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore
            };

            using (XmlReader reader = XmlReader.Create(
                        new StringReader(template),
                        xmlReaderSettings))
            {
                // MoveToContent lands on the root element and Read steps inside it. The loop then
                // walks every following node in document order, so an output element is found at
                // any depth.
                reader.MoveToContent();
                reader.Read();

                while (!reader.EOF && reader.ReadState == ReadState.Interactive)
                {
                    // The element is matched by local name only, so an output element under any
                    // prefix counts. Example: method='text' gives text/plain, while a media-type
                    // attribute wins over any method.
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
                            // An output element with neither a method nor a media type is skipped
                            // and the scan continues. Reading before continue keeps the loop from
                            // stopping on the same node.
                            reader.Read();
                            continue;
                        }

                        if (method.Compare("html")) return "text/html";
                        if (method.Compare("xml")) return "text/xml";
                        if (method.Compare("text")) return "text/plain";

                        // An unrecognised method also moves the scan on to later output elements.
                        reader.Read();
                        continue;
                    }

                    reader.Read();
                }
            }
        }
        catch (Exception ex)
        {
            // Any parse failure is logged as a warning and falls through to the text/html default
            // instead of failing the response.
            Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(Gallerel.Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(StylesheetMessageTransformationHelper)), ex, "Could not get http content-type from stylesheet output attributes, will use default text/html", Array.Empty<object>());
        }

        // We could not figure it out or something went wrong, return default text/html
        return "text/html";

    }
}
