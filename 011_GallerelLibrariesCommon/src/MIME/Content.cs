/*
 * Sniffs byte arrays by trying a parser: true when it accepts the input, false when it throws.
 */
using System;
using System.IO;
using System.Text;

using Newtonsoft.Json.Linq;

namespace Gallerel.Libraries.Common.MIME
{
	public static class Content
	{
		public static bool IsProbablyJson(this byte[] input)
		{
			try
			{
				JToken.Parse(Encoding.UTF8.GetString(input));
				return true;
			}
			catch
			{
				return false;
			}
		}

		public static bool IsProbablyXml(this byte[] input)
		{
			try
			{
				var reader = new System.Xml.XmlTextReader(new MemoryStream(input)) { DtdProcessing = System.Xml.DtdProcessing.Ignore };
				// Only the first node is read, so later malformed markup still returns true.
				return reader.Read();
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
