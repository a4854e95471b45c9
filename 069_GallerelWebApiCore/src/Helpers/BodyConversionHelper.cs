/*
 * Decides how a stored body is returned. With a target set, the body is always decoded to text and
 * re-encoded in the target, and the target's web name is reported. Without a target, the body
 * comes back as UTF-8 bytes when its source set is known, and unchanged when it is not. A
 * FormatException while decoding becomes a warning with a fallback only when sourceResolved is
 * true, and otherwise reaches the caller.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Helpers
{
    /// <summary>
    /// Converts a stored message body between character sets for a caller who asked for a specific
    /// one.
    /// </summary>
    public static class BodyConversionHelper
    {
        /// <summary>
        /// Converts a stored body between character sets.
        /// </summary>
        /// <param name="source">The character set the body is stored in. Null means Unknown.</param>
        /// <param name="sourceResolved">
        /// When true, a body that cannot be decoded with the source character set gets a warning
        /// instead of an exception.
        /// </param>
        /// <param name="target">
        /// The caller's choice. Null returns the body as UTF-8 when its character set is known,
        /// otherwise as stored.
        /// </param>
        public static (byte[] Bytes, string? EncodingName, string? Warning) Convert(
            byte[] stored,
            MessageEncodingType? source,
            bool sourceResolved,
            MessageEncodingType? target)
        {
            // A null source is treated as Unknown, so a null source with no target returns the
            // stored bytes untouched.
            var resolvedSource = source ?? MessageEncodingType.Unknown;

            // A MIME mail is first reduced by the MIME plug-in to its text, which it writes as UTF-8.
            if (resolvedSource == MessageEncodingType.MimeMailToText)
            {
                stored = new Gallerel.Plugin.MessageEncoding.MIME.MailToText().Convert(new MemoryStream(stored), out _).ToArray();
            }

            // A conversion was asked for.
            if (target is not null)
            {
                string text;
                string? warning = null;

                try
                {
                    text = MessageEncodingManager.DecodeToString(stored, resolvedSource);
                }
                catch (FormatException exception) when (sourceResolved)
                {
                    // The declared set and the stored bytes disagree. The source was wrong or
                    // unknown, not the caller, so this falls back and says so rather than refusing.
                    warning = CannotDecode(resolvedSource, exception, "it was read as UTF-8 to convert it");
                    // The fallback decodes with the Unknown set, which the warning tells the
                    // caller was read as UTF-8.
                    text = MessageEncodingManager.DecodeToString(stored, MessageEncodingType.Unknown);
                }

                // Encoding into the target is outside the try, so a failure there is not turned
                // into a warning.
                var bytes = MessageEncodingManager.EncodeFromString(text, target.Value);
                return (bytes, MessageEncodingManager.GetEncoding(target.Value).WebName, warning);
            }

            // No character set is known, so the body is returned as stored.
            if (resolvedSource == MessageEncodingType.Unknown)
            {
                // Null encoding name and no warning tell the caller the bytes are exactly as
                // stored.
                return (stored, null, null);
            }

            try
            {
                return (MessageEncodingManager.DecodeToUtf8Bytes(stored, resolvedSource), "utf-8", null);
            }
            catch (FormatException exception) when (sourceResolved)
            {
                // When decoding fails here, the stored bytes come back unchanged with no encoding
                // name, and the warning explains why.
                return (stored, null, CannotDecode(resolvedSource, exception, "it is returned as stored"));
            }
        }

        private static string CannotDecode(MessageEncodingType encoding, FormatException exception, string outcome)
            => $"The message body could not be decoded with '{MessageEncodingManager.GetName(encoding)}', the encoding set for it, so {outcome}. {exception.Message}";
    }
}
