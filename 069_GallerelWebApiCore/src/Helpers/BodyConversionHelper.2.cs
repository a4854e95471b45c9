using System;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Helpers;

/// <summary>
/// Converts a stored message body between the binary form it is kept in and the text a caller works with,
/// so bytes already saved under one encoding are delivered as a different one.
///
/// This is a returning-time concern only. The stored bytes are left untouched.
/// </summary>
public static class BodyConversionHelper
{
    /// <summary>
    /// Converts stored message body bytes into a new, already encoded body, to be used as if it were
    /// the original in the response returned to the caller.
    /// </summary>
    /// <param name="stored">The raw body bytes, exactly as they were saved.</param>
    /// <param name="source">The encoding the bytes are in. Reads as UTF-8 when it is not set.</param>
    /// <param name="sourceResolved">Whether <paramref name="source"/> was itself resolved. Controls the
    /// fallback used when the bytes cannot be decoded under it.</param>
    /// <param name="target">The wanted encoding. When it is not set, the body is returned as UTF-8.</param>
    /// <returns>
    /// The bytes to return, the encoding name they now carry, and why the byte pattern could not be read
    /// with the encoding it was set to with, when it could not.
    /// </returns>
    /// <exception cref="FormatException">
    /// The bytes do not follow the encoding they are set as, and that encoding was not resolved.
    /// </exception>
    public static (byte[] Bytes, string ContentEncodingName, string ConversionError) Convert(
        byte[] stored,
        MessageEncodingType? source,
        bool sourceResolved,
        MessageEncodingType? target)
    {
        // A missing source encoding is treated as UTF-8.
        var storedAs = source ?? MessageEncodingType.Utf8;

        // With a target set, the body is always decoded and re-encoded, even when target equals
        // source.
        if (target.HasValue)
        {
            string text;
            string notRead = null;

            try
            {
                text = MessageEncodingManager.DecodeToString(stored, storedAs);
            }
            catch (FormatException ex) when (sourceResolved)
            {
                // The announced encoding does not fit the bytes, so no text can be taken from it.
                // The bytes are read as UTF-8 instead.
                notRead = CannotDecode(storedAs, ex, "it was read as UTF-8 to convert it");
                text = MessageEncodingManager.DecodeToString(stored, MessageEncodingType.Utf8);
            }

            var converted = MessageEncodingManager.EncodeFromString(text, target.Value);
            // WebName is the lowercase name, for example "utf-8".
            var name = MessageEncodingManager.GetEncoding(target.Value).WebName;

            return (converted, name, notRead);
        }

        if (storedAs == MessageEncodingType.Utf8)
        {
            // Returns the stored array itself, not a copy, with no encoding name.
            return (stored, null, null);
        }

        // The body is stored in another encoding, so it is decoded to UTF-8 bytes without changing anything stored.
        try
        {
            // The encoding name is fixed as "utf-8" because the output is always UTF-8.
            return (MessageEncodingManager.DecodeToUtf8Bytes(stored, storedAs), "utf-8", null);
        }
        catch (FormatException ex) when (sourceResolved)
        {
            // Bytes come back exactly as stored, with a null encoding name and the reason set.
            return (stored, null, CannotDecode(storedAs, ex, "it is returned as stored"));
        }
    }

    private static string CannotDecode(MessageEncodingType encoding, FormatException ex, string outcome)
        => $"The message body could not be decoded with '{MessageEncodingManager.GetName(encoding)}', the encoding set for it, so {outcome}. {ex.Message}";
}
