using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Gallerel.Libraries.Common.MIME
{
	/// <summary>
	/// Tells a content type from a file name and/or the first bytes of the content.
	/// </summary>
	public static class ContentType
	{
		private const string Binary = "application/octet-stream";

		private static readonly (byte[] Magic, string Type)[] Signatures =
		{
			(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, "image/png"),
			(new byte[] { 0xFF, 0xD8, 0xFF }, "image/jpeg"),
			(new byte[] { 0x47, 0x49, 0x46, 0x38 }, "image/gif"),
			(new byte[] { 0x42, 0x4D }, "image/bmp"),
			(new byte[] { 0x25, 0x50, 0x44, 0x46 }, "application/pdf"),
			(new byte[] { 0x50, 0x4B, 0x03, 0x04 }, "application/zip"),
			(new byte[] { 0x1F, 0x8B }, "application/gzip"),
		};

		private static readonly Dictionary<string, string> Extensions = new(StringComparer.OrdinalIgnoreCase)
		{
			[".txt"] = "text/plain", [".csv"] = "text/csv", [".xml"] = "text/xml", [".xsl"] = "text/xml", [".xslt"] = "text/xml",
			[".html"] = "text/html", [".htm"] = "text/html", [".json"] = "application/json", [".pdf"] = "application/pdf",
			[".png"] = "image/png", [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".gif"] = "image/gif", [".bmp"] = "image/bmp",
			[".svg"] = "image/svg+xml", [".zip"] = "application/zip", [".gz"] = "application/gzip",
		};

		/// <summary>
		/// The file suffix (without the dot) that stands for a content type, or null when none is known.
		/// </summary>
		public static string GetFileSuffix(string contentType)
		{
			var type = contentType?.Split(';')[0].Trim();
			return Extensions.FirstOrDefault(e => string.Equals(e.Value, type, StringComparison.OrdinalIgnoreCase)).Key?.TrimStart('.');
		}

		/// <summary>
		/// The type of the stream's first bytes; with trustBody the whole text is parsed as XML or JSON too. The position is kept.
		/// </summary>
		public static string Get(Stream stream, bool trustBody = false)
		{
			long position = stream.Position;
			stream.Position = 0;
			var content = new MemoryStream();
			stream.CopyTo(content);
			stream.Position = position;
			return FromContent(content.ToArray(), trustBody) ?? Binary;
		}

		/// <summary>
		/// The type the file name's extension names, else the content's; with trustBody the content decides first.
		/// </summary>
		public static string Get(string fileName, byte[] content, bool trustBody)
		{
			Extensions.TryGetValue(Path.GetExtension(fileName ?? string.Empty), out var byName);
			var byContent = content == null ? null : FromContent(content, trustBody);
			return (trustBody ? byContent ?? byName : byName ?? byContent) ?? Binary;
		}

		private static string FromContent(byte[] content, bool trustBody)
		{
			foreach (var (magic, type) in Signatures)
			{
				if (content.Length >= magic.Length && content.Take(magic.Length).SequenceEqual(magic))
				{
					return type;
				}
			}

			var head = Encoding.UTF8.GetString(content, 0, Math.Min(content.Length, 512)).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
			if (head.StartsWith("<!doctype html", StringComparison.OrdinalIgnoreCase) || head.StartsWith("<html", StringComparison.OrdinalIgnoreCase))
			{
				return "text/html";
			}

			if (head.StartsWith("<?xml", StringComparison.Ordinal) || (trustBody && content.IsProbablyXml()))
			{
				return "text/xml";
			}

			if (trustBody && (head.StartsWith("{") || head.StartsWith("[")) && content.IsProbablyJson())
			{
				return "application/json";
			}

			return content.Length == 0 || content.Take(512).Contains((byte)0) ? null : "text/plain";
		}
	}
}
