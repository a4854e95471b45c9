/*
 * Validates an XML stream against an XSD stream by reading the whole document through a
 * schema-validating XmlReader. Rs_ValidationEventHandler turns each warning and error into an
 * Error entry and counts it, while any exception, such as malformed XML or an unreadable schema,
 * is added as one more ERROR. Errors stays null until the first message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Libraries.Utils.Validation
{
    public class XmlXsdValidator
    {
        /// <summary>
        /// Counts warnings as well as errors, so a warning alone makes IsValidXmlEx return false;
        /// the count and the list carry over between calls on one instance.
        /// </summary>
        int nErrors = 0;
        private List<Error> errors;

        public List<Error> Errors
        {
            get { return errors; }
        }

        public bool IsValidXmlEx(Stream strXmlLocation, Stream strXsdLocation)
        {
            bool result = false;

            try
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.ValidationType = ValidationType.Schema;
                // ProcessSchemaLocation also loads schemas named by schemaLocation hints in the
                // XML, and ReportValidationWarnings routes warnings to the handler.
                readerSettings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation | System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;
                readerSettings.ValidationEventHandler += new ValidationEventHandler(Rs_ValidationEventHandler);
                readerSettings.Schemas.Add(null, XmlReader.Create(strXsdLocation));
                using (XmlReader reader = XmlReader.Create(strXmlLocation, readerSettings))
                {
                    // Validation only happens while reading, so the document is read to its end.
                    while (reader.Read()) { }
                }

                if (nErrors <= 0)
                    result = true;
            }
            catch (Exception exc)
            {
                if (errors == null)
                {
                    errors = new List<Error>();
                }

                Error error = new Error { Title = "ERROR", Message = exc.Message };
                errors.Add(error);

                result = false;
            }

            return result;
        }

        void Rs_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (errors == null)
            {
                errors = new List<Error>();
            }

            Error error = new Error();
            if (e.Severity == XmlSeverityType.Warning)
            {
                error.Title = "WARNING";
            }
            else
            {
                error.Title = "ERROR";
            }

            nErrors++;
            error.Message = $"Line {e.Exception.LineNumber}, position {e.Exception.LinePosition}, Message: '{e.Exception.Message}'";
            errors.Add(error);
        }
    }
}
