/*
 * Renders the error page shown when a message could not be transformed with XSLT or Liquid, inside
 * the shared error layout. It fills in defaults for the title and message from the ViewBag, then
 * writes the status code, an optional dashboard link and the message. A collapsible details card
 * lists the exception held in the dynamic Model. When the failure came from reading a stylesheet,
 * the card also shows an excerpt of the stylesheet template around the reported line, with the
 * failing character marked in red. Two script functions toggle that details card, and the card's
 * element ids must match the ids those functions look up.
 */
namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Gallerel.Libraries.Model.Config;


    using System;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    internal sealed partial class Views_Shared_Error_500TransformMessage : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // A missing or empty title falls back to a fixed heading, so the layout always gets
            // one.
            if (ViewBag.Title == null || string.IsNullOrEmpty(ViewBag.Title))
            {
                ViewBag.Title = "Internal server error";
            }

            // A missing or empty message gets a default wrapped in HtmlString, which Write emits
            // without encoding. A supplied message is URL-decoded and stays a plain string, so
            // Write HTML-encodes it.
            if (ViewBag.Message == null || string.IsNullOrEmpty(ViewBag.Message))
            {
                ViewBag.Message = new HtmlString("Could not transform message using XSLT/Liquid");
            }
            else
            {
                ViewBag.Message = Flurl.Url.Decode(ViewBag.Message, false);
            }

            Layout = "~/Views/Shared/_Error.cshtml";

            // The stylesheet is read only in the stylesheet-error branch below, where its Template
            // is shown as the source excerpt.
            var stylesheet = (Stylesheet)this.ViewBag.Stylesheet;

            WriteLiteral("\r\n<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        <i class=\"far fa-fw fa-triangle-exclamation\"></i> Internal Server Error\r\n        <div class=\"small\">");
            Write(ViewBag.StatusCode);
            WriteLiteral(" - An error occurred while attempting to show the message</div>\r\n    </div>\r\n");
            // The dashboard link is shown unless HideDashboardButton is set to true.
            if (ViewBag.HideDashboardButton == null || ViewBag.HideDashboardButton == false)
            {
                WriteLiteral("\t\t<div class=\"page-btn-toolbar\">\r\n\t\t\t<div class=\"btn-group\">\r\n\t\t\t\t<a class=\"btn btn-primary\"");
                // The href is resolved with Url.Content from the application root, so it still
                // points at the dashboard when the app runs under a path base.
                BeginWriteAttribute("href", " href=\"", 985, "\"", 1010, 1);
                WriteAttributeValue("", 992, Url.Content("~/"), 992, 18, false);
                EndWriteAttribute();
                WriteLiteral("><i class=\"fas fa-fw fa-tachometer-alt\"></i> Go to the Gallerel Dashboard</a>\r\n\t\t\t</div>\r\n\t\t</div>\r\n");
            }
            WriteLiteral("</div>\r\n<hr />\r\n<div class=\"card\">\r\n    <div class=\"card-header\">Message</div>\r\n    <div class=\"card-body\">");
            Write(ViewBag.Message);
            WriteLiteral("</div>\r\n</div>\r\n");
            // The toggle functions are wrapped by the WebOptimizer script tag helper. They switch
            // display on errorDetails, errorDetailsShow and errorDetailsHide, the ids used in the
            // card written after this block.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "c4c73455a9ad13a6318788c1395143511935bc8090ebb3a1922ede0d4638d7df6329", async() => {
                WriteLiteral("\r\n    function showDetails(e) {\r\n        e.preventDefault();\r\n        document.getElementById('errorDetails').style.display = 'block';\r\n        document.getElementById('errorDetailsHide').style.display = 'block';\r\n        document.getElementById('errorDetailsShow').style.display = 'none';\r\n    }\r\n    function hideDetails(e) {\r\n        e.preventDefault();\r\n        document.getElementById('errorDetailsShow').style.display = 'block';\r\n        document.getElementById('errorDetails').style.display = 'none';\r\n        document.getElementById('errorDetailsHide').style.display = 'none';\r\n    }\r\n");
            }
            );
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the tag helper did not replace the content, the script body above is rendered as
            // the element's content.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Ending the scope restores the previous execution context, so each Begin needs this
            // matching End.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n<div class=\"card my-3\" id=\"accordionMessageTypes\">\r\n    <div class=\"card-header\">\r\n        <div id=\"errorDetailsShow\">\r\n            <a href=\"#integrations\" onclick=\"showDetails(event);\">\r\n                Show full details\r\n                <i class=\"close fa fa-chevron-right\"></i>\r\n            </a>\r\n        </div>\r\n        <div id=\"errorDetailsHide\" style=\"display:none;\">\r\n            <a href=\"#integrations\" onclick=\"hideDetails(event);\">\r\n                Hide full details\r\n                <i class=\"close fa fa-chevron-up\"></i>\r\n            </a>\r\n        </div>\r\n    </div>\r\n    <div class=\"card-body collapse\" id=\"errorDetails\" style=\"display:none;\">\r\n        <strong class=\"mb-3\">\r\n            Exception:\r\n        </strong>\r\n        ");
            // Model is dynamic and is used as an exception, with Message and InnerException. Its
            // message is HTML-encoded by Write.
            Write(Model.Message.ToString());
            WriteLiteral("\r\n\r\n\r\n");
            // The branch is chosen by text in the exception message, and an inner exception must
            // also be present. A position excerpt is shown only when both line and position are
            // positive.
            if (Model.InnerException != null &&
                Model.Message.Contains("Error reading stylesheet"))
            {
                if (ViewBag.LineNumber > 0 && ViewBag.LinePosition > 0)
                {
                    WriteLiteral("                <div>An error occurred at Line: ");
                    Write(ViewBag.LineNumber);
                    WriteLiteral(", Position: ");
                    Write(ViewBag.LinePosition);
                    WriteLiteral(" in the XSLT</div>\r\n                <br />\r\n");
                    string content = null;
                    // The template is read line by line from the start. Reading stops at
                    // LineNumber + 15 or at the end of the text, whichever comes first.
                    var reader = new StringReader(stylesheet.Template);
                    WriteLiteral("                <div>------------------------------------------------------</div>\r\n");
                    for (int lineNr = 1; lineNr <= ViewBag.LineNumber + 15; lineNr++)
                    {
                        content = reader.ReadLine();
                        if (content == null)
                        {
                            break;
                        }
                        if (ViewBag.LineNumber == lineNr ||
                            lineNr == ViewBag.LineNumber - 1 ||
                            lineNr == ViewBag.LineNumber + 1)
                        {
                            if (ViewBag.LineNumber == lineNr)
                            {
                                if (content.Length > 0)
                                {
                                    // Position 1 marks the first character. The rest of the line
                                    // is then written from index 1.
                                    if (ViewBag.LinePosition == 1)
                                    {
                                        WriteLiteral("<strong style=\"color:red;\">" + HtmlEncoder.Encode(content.Substring(0, 1)) + "</strong>");
                                        if (content.Length > 1)
                                        {
                                            Write(content.Substring(ViewBag.LinePosition));
                                        }
                                        WriteLiteral("<br />");
                                    }
                                    else if (ViewBag.LinePosition > 1 && ViewBag.LinePosition < content.TrimEnd().Length)
                                    {
                                        Write(content.Substring(0, ViewBag.LinePosition - 1));
                                        WriteLiteral("<strong style=\"color:red;\">" + HtmlEncoder.Encode((string)content.Substring(ViewBag.LinePosition - 1, 1)) + "</strong>");
                                        Write(content.Substring(ViewBag.LinePosition));
                                        WriteLiteral("<br />");
                                    }
                                    else if (ViewBag.LinePosition > content.TrimEnd().Length)
                                    {
                                        Write(content);
                                        WriteLiteral("<br />");
                                        content = reader.ReadLine();
                                        if (content == null)
                                        {
                                            break;
                                        }
                                        // The indent is the count of leading whitespace. For "
                                        // <x>" it is 4, so four spaces are written and then "<" is
                                        // marked.
                                        int indent = content.Length - content.TrimStart().Length;
                                        if (indent > 0)
                                        {
                                            Write(new string(' ', indent));
                                        }
                                        if (content.Length > indent)
                                        {
                                            WriteLiteral("<strong style=\"color:red;\">" + HtmlEncoder.Encode(content.Substring(indent, 1)) + "</strong>");
                                            Write(content.Substring(indent + 1));
                                        }
                                        WriteLiteral("<br />");
                                    }
                                    else
                                    {
                                        // This case is for a position equal to the trimmed length.
                                        // The text before the position is written, and everything
                                        // from the position to the end of the line is marked.
                                        Write(content.Substring(0, ViewBag.LinePosition - 1));
                                        WriteLiteral("<strong style=\"color:red;\">" + HtmlEncoder.Encode((string)content.Substring(ViewBag.LinePosition - 1)) + "</strong>");
                                        WriteLiteral("<br />");
                                    }
                                }
                                else
                                {
                                    // An empty reported line becomes just a line break.
                                    WriteLiteral("<br />");
                                }
                            }
                            else
                            {
                                Write(content);
                                WriteLiteral("<br />");
                            }
                        }
                    }
                    WriteLiteral("                <div>------------------------------------------------------<br /></div>\r\n");
                }
                else
                {
                    WriteLiteral("                <br />\r\n");
                }
            }
            else if (Model.InnerException != null &&
                Model.Message.Contains("Error reading body"))
            {
                // Body errors in the XML data report only the line and position. No excerpt is
                // shown, since the data is not available here.
                if (ViewBag.LineNumber > 0 && ViewBag.LinePosition > 0)
                {
                    WriteLiteral("                <div>An XML error exists at Line: ");
                    Write(ViewBag.LineNumber);
                    WriteLiteral(", Position: ");
                    Write(ViewBag.LinePosition);
                    WriteLiteral(" in the data.</div>\r\n                <br />\r\n");
                }
            }
            WriteLiteral("\r\n");
            // At most two levels of inner exceptions are shown. Each message is HTML-encoded by
            // Write.
            if (Model.InnerException != null)
            {
                WriteLiteral("            <br />\r\n            <strong>\r\n                Inner Exception:<br />\r\n            </strong>\r\n");
                Write(Model.InnerException.Message.ToString());
                WriteLiteral("<br />\r\n");
                if (Model.InnerException.InnerException != null)
                {
                    WriteLiteral("                <br />\r\n                <strong>\r\n                    Inner Inner Exception:<br />\r\n                </strong>\r\n");
                    Write(Model.InnerException.InnerException.Message.ToString());
                    WriteLiteral("<br />\r\n");
                }
            }
            WriteLiteral("    </div>\r\n</div>\r\n");
        }

        // The generated members that the markup half above uses.
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// One runner is kept per page instance and runs the tag helpers of each tag-helper
        /// element.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// The scope manager is created on first use. It is given the page's start and end
        /// writing-scope callbacks, so tag helper content is captured into a buffer rather than the
        /// response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager =>
            __backed__tagHelperScopeManager ??= new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
        /// <summary>
        /// This field holds the script tag helper instance that is created and used for the script
        /// block above.
        /// </summary>
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        /// <summary>
        /// Razor injects the URL helper when the page is activated, and the dashboard href uses it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
    }
}
