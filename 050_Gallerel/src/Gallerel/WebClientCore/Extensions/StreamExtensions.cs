using Newtonsoft.Json.Linq;
using System.Text;
using System.Xml;

namespace Gallerel.WebClientCore.Extensions
{
	public static class StreamExtensions
	{
		/// <summary>
		/// Determines whether [is probably json] [the specified input].
		/// </summary>
		/// <param name="input">The input.</param>
		/// <returns><c>true</c> if [is probably json] [the specified input]; otherwise, <c>false</c>.</returns>
		public static bool IsProbablyJson(this string input)
		{
			try
			{
				// Any parse failure, including a null input, lands in the catch and yields false.
				JToken j = JToken.Parse(input);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether [is probably json] [the specified input].
		/// </summary>
		/// <param name="input">The input.</param>
		/// <returns><c>true</c> if [is probably json] [the specified input]; otherwise, <c>false</c>.</returns>
		public static bool IsProbablyJson(this Stream input)
		{
			try
			{
				// Setting Position throws on a non-seekable stream, and the catch turns that into
				// false. The stream is left at its end afterwards.
				input.Position = 0;
				// The reader is not disposed, so the caller's stream stays open.
				var sr = new StreamReader(input);
				var text = sr.ReadToEnd();

				JToken j = JToken.Parse(text);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether [is probably XML] [the specified input].
		/// </summary>
		/// <param name="input">The input.</param>
		/// <returns><c>true</c> if [is probably XML] [the specified input]; otherwise, <c>false</c>.</returns>
		public static bool IsProbablyXml(this string input)
		{
			try
			{
				var doc = new XmlTextReader(new StringReader(input)) { DtdProcessing = DtdProcessing.Ignore };
				// Only the first node is read, so text that is well formed at the start but broken
				// later still counts as XML.
				return doc.Read();
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether [is probably XML] [the specified input].
		/// </summary>
		/// <param name="input">The input.</param>
		/// <returns><c>true</c> if [is probably XML] [the specified input]; otherwise, <c>false</c>.</returns>
		public static bool IsProbablyXml(this Stream input)
		{
			try
			{
				var doc = new XmlTextReader(input) { DtdProcessing = DtdProcessing.Ignore };
				// Only XmlException is caught here; other failures, such as a null stream,
				// propagate to the caller.
				return doc.Read();
			}
			catch (XmlException)
			{
				return false;
			}
			finally
			{
				// Reset the Stream, so in HttpMessagePlus's GetDisplayBody we can read the stream again.
				input.Seek(0, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// Attempts to pretty-print the given Stream input as XML and returns the encoding used.
		/// </summary>
		/// <param name="input">The XML stream to read and format.</param>
		/// <param name="output">When this method returns, contains the pretty-printed XML string, or String.Empty if parsing failed.</param>
		/// <param name="encoding">When this method returns, contains the text encoding detected by the XmlTextReader (or Encoding.Default if parsing fails).</param>
		/// <returns><c>true</c> if the stream contained valid XML and was formatted successfully; otherwise, <c>false</c>.</returns>
		public static bool TryParseXml(this Stream input, out string output, out Encoding encoding)
		{
			// Stays Encoding.Default when the first Read finds nothing or throws.
			encoding = Encoding.Default;

			// Pre-initialize the output variable to avoid null issues
			output = string.Empty;

			//
			// This is most likely not needed, some Streams don't support seek.
			//
			var position = input.CanSeek ? input.Position : 0;

			try
			{
				var doc = new XmlTextReader(input) { DtdProcessing = DtdProcessing.Ignore };

				if (!doc.Read())
				{
					return false;
				}

				// If we successfully read, the encoding should be populated
				encoding = doc.Encoding;

				using (var sw = new StringWriter())
				{
					using (var xtw = new XmlTextWriter(sw))
					{
						xtw.Formatting = Formatting.Indented;

						do
						{
							// WriteNode with false does not copy default attributes from a DTD,
							// which DtdProcessing.Ignore skips anyway.
							xtw.WriteNode(doc, false);
						} while (!doc.EOF);

						// output is set here on success
						output = sw.ToString();

						// Returning inside the using blocks still disposes the writers, but output
						// was already taken from the StringWriter.
						return true;
					}
				}
			}
			catch (XmlException)
			{
				// Output may hold nothing useful here; it is reset to empty only at the start, and
				// a failure midway never assigns it.
				return false;
			}
			finally
			{
				// Restore stream position
				if (input.CanSeek)
				{
					// Restores the position saved before parsing, so the caller can read the
					// stream again.
					input.Seek(position, SeekOrigin.Begin);
				}
			}
		}
	}
}
