using MimeKit.Encodings;
using Gallerel.Libraries.Plugins.Core;

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Gallerel.Plugin.MessageEncoding.MIME;

/// <summary>
/// Gallerel Plugin for Converting to string base64 encoded
/// </summary>
/// <seealso cref="Gallerel.Libraries.Plugins.Core.MessageEncodingPlugin.MessageEncodingPluginConvert" />
/// <remarks>
/// Constructor
/// </remarks>
public sealed class Base64EncodeUnix() : MessageEncodingPlugin.MessageEncodingPluginConvert
{
	/// <summary>
	/// Gets the unique GUID for the plugin.
	/// </summary>
	public override Guid PluginGUID { get { return Guid.Parse("10CDA93A-CC22-4134-A28F-61806A791355"); } }

	/// <summary>
	/// Gets the plugin name.
	/// </summary>
	public override string Name { get { return "Base64 Encode"; } }

	/// <summary>
	/// Gets the plugin description.
	/// </summary>
	public override string Description { get { return "Converts the text into encoded Base64 string"; } }

	/// <summary>
	/// Gets the plugin version.
	/// </summary>
	public override string Version { get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion!; } }

	/// <summary>
	/// Converts the specified message body into Base64 encoded.
	/// </summary>
	/// <param name="data">The message body.</param>
	/// <param name="encoding">The encoding.</param>
	/// <returns></returns>
	public override MemoryStream Convert(MemoryStream data, out string encoding)
	{
		// Base64 output is plain ASCII, so it is also valid UTF-8.
		encoding = "utf-8";

		// Output lines are wrapped at 200 characters.
		var b64Encoder = new Base64Encoder(200);

		byte[] inputBytes = data.ToArray();
		Int32 inputLenght = inputBytes.Length;

		var output = new MemoryStream();

		int inputPointer = 0;
		do
		{
			// Sized for the largest chunk of 4000 bytes, with room for bytes held over from the
			// previous chunk and for line breaks.
			byte[] Base64bytes = new byte[b64Encoder.EstimateOutputLength(4000)];

			// Can only convert smaller chunks.
			int chunkLength = System.Convert.ToInt32(Math.Min(4000, inputLenght));
			// Every chunk but the last goes through Encode, and only the final chunk goes through
			// Flush, which writes out the bytes still held back and the padding. If the input is
			// empty, one Flush of zero bytes runs.
			int encoded = inputLenght - chunkLength > 0
				? b64Encoder.Encode(inputBytes, inputPointer, chunkLength, Base64bytes)
				: b64Encoder.Flush(inputBytes, inputPointer, chunkLength, Base64bytes);

			inputLenght = inputLenght - chunkLength;
			inputPointer = inputPointer + chunkLength;

			output.Write(Base64bytes, 0, encoded);
		}
		while (inputLenght > 0);

		// Rewound so the caller reads from the start.
		output.Position = 0;

		return output;
	}
}
