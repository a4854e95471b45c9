/*
 * Extracts values from a JSON message body in two stages, using settings parsed from the
 * expression. The outer JSON path selects tokens that each hold Base64 text. Each is decoded as
 * UTF-8 JSON, and the inner path is applied to that JSON. All matches from every outer token are
 * gathered into one de-duplicated set. The form for editing the two paths comes from
 * SchemaJsonHelper.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace Gallerel.Plugin.SearchField.JSON.SearchFieldExpressionTypes.JSONBase64DecodeJson
{
    public class JSONBase64DecodeJson : SearchFieldContextBodyExpressionType
	{
		public override Guid PluginGUID
		{
			get { return Guid.Parse("DFC4F5A8-0566-42DA-9B19-9BCDE18DA393"); }
		}
		public override string? Name
		{
			get { return "JSON Path Base64 Decode with JSON Path"; }
		}
		public override string? Description
		{
			get
			{
				return "Extracts data from JSON formatted files using JSON path.";
			}
		}
		
		public override string WebSite
		{
			get
			{
				return "http://www.gallerel.example/";
			}
		}

		public override string? SettingsSchema
		{
            get
            {
				return SchemaJsonHelper.GetSettingsSchemaJsonPathOnWrappedJsonPath();
            }
		}

        public override string Version
        {
            get
            {
				// Reports the file version of the assembly this type is loaded from.
				return FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
			}
		}

        public override HashSet<string> ExtractValuesFromEvent(string? expression, IDictionary<string, string> contextProperties, Stream? bodyStream)
		{
            SettingsModel_JsonPathOnWrappedJsonPath settings;
            try
            {
                // Any failure while deserializing is rewrapped as ArgumentException, so a
                // malformed expression surfaces as a single error type.
                settings = JsonConvert.DeserializeObject<SettingsModel_JsonPathOnWrappedJsonPath>(expression); 
            }
            catch (Exception ex)
            {
                throw new ArgumentException("The expression is not valid!", ex);
            }

			if (bodyStream == null) {
				throw new ArgumentException("Message data is null!");
			}

			var values = new HashSet<string>();
			// Rewinds to the start before parsing, because earlier readers may have moved the
			// position; the stream must be seekable.
			bodyStream.Position = 0;
			try
			{

                // Disposing this reader when the method ends also closes bodyStream.
                using var streamReader = new StreamReader(bodyStream);
                using var jsonReader = new JsonTextReader(streamReader);

				var matchingOuterValues = JToken.ReadFrom(jsonReader).SelectTokens(settings.JsonPath);

                foreach (var outerValue in matchingOuterValues)
                {
                    // Each outer match is cast to a string and must be valid Base64. A bad value
                    // makes FromBase64String throw, which is traced and rethrown below.
                    var base64String = (string)outerValue;

                    var jsonOnWrappedStreamRaw = Convert.FromBase64String(base64String);

					// The decoded bytes are turned back into a stream so the same path extraction
					// serves the inner JSON.
					var jsonOnWrappedStream = GenerateStreamFromString(Encoding.UTF8.GetString(jsonOnWrappedStreamRaw));

                    var innerJsonMatchingValues = ExtractValuesUsingJsonPath(settings.JsonOnWrapped, jsonOnWrappedStream);

				    foreach (var innerJsonMatchingValue in innerJsonMatchingValues)
				    {
					    // The set drops duplicates across outer tokens: two wrapped documents that
					    // both yield "a" add only one "a".
					    values.Add(innerJsonMatchingValue);
				    }
				}
			}
			catch (Exception e)
			{
				// Logs the full exception, then rethrows with the original stack trace intact.
				Trace.Write(e.ToString());
				throw;
			}

			return values;
		}

		/// <summary>
		/// StreamWriter's default encoding is UTF-8. The writer is never disposed, which leaves the
		/// MemoryStream open, and the position is reset to 0 so reading starts at the beginning.
		/// </summary>
		public static Stream GenerateStreamFromString(string s)
		{
			var stream = new MemoryStream();
			var writer = new StreamWriter(stream);
			writer.Write(s);
			writer.Flush();
			stream.Position = 0;
			return stream;

		}

		/// <summary>
		/// Expressions of this type need no conversion and come back unchanged.
		/// </summary>
		public override string UpdateExpression(string expression)
		{
            // Do not update the expression
			return expression;
		}

		/// <summary>
		/// Parses the whole stream as one JSON token and casts each match of the path to a string.
		/// The stream is closed when the reader is disposed.
		/// </summary>
		internal HashSet<string> ExtractValuesUsingJsonPath(string jsonPathExpression, Stream bodyStream)
		{
			var values = new HashSet<string>();
            using (var streamReader = new StreamReader(bodyStream))
                using (var jsonReader = new JsonTextReader(streamReader))
                {
                    var matches = JToken.ReadFrom(jsonReader)
                                        .SelectTokens(jsonPathExpression);

                    foreach (var match in matches)
                    {
                        values.Add((string)match);
                    }
                }

			return values;
		}

    }
}
