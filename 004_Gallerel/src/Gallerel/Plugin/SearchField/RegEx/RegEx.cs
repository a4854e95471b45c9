using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Gallerel.Plugin.SearchField.RegEx.Helpers;

namespace Gallerel.Plugin.SearchField.RegEx
{
    public class RegEx : IM.Libraries.Plugins.Core.SearchFieldExpressionTypes.SearchFieldContextBodyExpressionType
    {
        /// <summary>
        /// Gets the unique ID of the ExecutionPlugin.
        /// </summary>
        public override Guid PluginGUID
        {
            get
            {
                // This ID must stay fixed for saved search fields to keep resolving to this
                // plugin.
                return Guid.Parse("F6D85F90-DE40-4CC4-B51E-8FA0ED74764C");
            }
        }

        /// <summary>
        /// Gets the name of the extractor.
        /// </summary>
        public override string Name
        {
            get
            {
                return "RegEx";
            }
        }

        /// <summary>
        /// Gets the description of the extractor.
        /// </summary>
        public override string Description
        {
            get
            {
                return @"Extracts a value from a message using a regular expression. This default extractor loads the entire message into RAM so make sure to apply this extraction method on smaller messages only";
            }
        }

        /// <summary>
        /// Gets the website, how to use this custom field expression type.
        /// </summary>
        public override string WebSite
        {
            get
            {
                return "http://www.vendor.example";
            }
        }

        /// <summary>
        /// Gets the expected settings schema for the defined settings.
        /// </summary>
        public override string SettingsSchema
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the version of the plugin.
        /// </summary>
        public override string Version
        {
            get
            {
                return BaseHelper.Version;
            }
        }

        /// <summary>
        /// Extracts a value from the message body.
        /// </summary>
        /// <param name="expression">The RegEx expression like <![CDATA[(?<=<InvoiceHead_Invoice>)(.*?)(?=.</InvoiceHead_Invoice>)]]></param>
        /// <param name="contextProperties">Optional properties.</param>
        /// <param name="bodyStream">The message body stream.</param>
        /// <exception cref="System.ArgumentException">
        /// Expression is empty!
        /// or
        /// Message data is null!.
        /// </exception>
        /// <returns>The extracted value, all matches that are found in the document.</returns>
        public override HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, object> contextProperties, Stream bodyStream)
        {
            // A null or empty expression is rejected here, before the stream is touched.
            if (string.IsNullOrEmpty(expression))
                throw new ArgumentException("Expression is empty!");

            if (bodyStream == null)
                throw new ArgumentException("Message data is null!");

            // The set compares with case, so "ABC" and "abc" are both kept even though matching
            // ignores case.
            HashSet<string> matches = new HashSet<string>();

            // Rewinds so the whole body is read even if earlier code moved the position. The
            // stream must be seekable or this throws.
            bodyStream.Position = 0;

            try
            {
                // The reader is not disposed, so the body stream stays open for the caller. The
                // text is decoded as UTF-8 unless a byte order mark says otherwise.
                var message = new StreamReader(bodyStream).ReadToEnd();

                // IgnorePatternWhitespace drops unescaped spaces and treats # as a comment start
                // in the expression, so literal spaces must be escaped. A match running longer
                // than five seconds throws RegexMatchTimeoutException to the caller.
                foreach (Match match in Regex.Matches(message, expression, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace, TimeSpan.FromSeconds(5)))
                {
                    // A Match holds a single capture, the whole match, so group values are never
                    // added on their own.
                    foreach (Capture capture in match.Captures)
                    {
                        if (capture.Length > 0)
                            matches.Add(capture.Value.Trim());
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return matches;
        }

        /// <summary>
        /// Updates the expression before it is saved in the database. Plugin should not do any changes!
        /// </summary>
        /// <param name="expression">The expression to update.</param>
        /// <returns>the modified expression, if updated.</returns>
        public override string UpdateExpression(string expression)
        {
            // The expression is stored exactly as entered.
            return expression;
        }
    }
}
