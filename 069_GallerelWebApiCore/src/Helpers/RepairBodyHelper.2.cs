using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.MessageControl;
using Gallerel.Libraries.Model.Config;
using System;

namespace Gallerel.WebAPICore.Helpers;

public static class RepairBodyHelper
{
    /// <summary>
    /// Picks the representation a repair request should carry. A new <see cref="MessageToBase.Body"/> is used as-is. Without a
    /// requested encoding, unedited text sends the original bytes, and edited <see cref="MessageToBase.BodyText"/> is encoded like
    /// the original in the source message's encoding. A caller supplied <see cref="MessageToBase.MessageEncoding"/> wins, including
    /// on unedited text. A missing or binary source encoding falls back to Default; a binary request encoding yields an error.
    /// Use the returned error to answer with a bad request.
    /// </summary>
    public static (byte[]? body, MessageEncodingType encoding, string? error) Build(MessageToBase message, byte[]? original)
    {
        // Only a new raw Body without BodyText skips encoding; the raw bytes go out unchanged and
        // Default is reported.
        if (message.BodyText == null && message.Body != null)
            return (message.Body, MessageEncodingType.Default, null);

        // A source encoding that is not configurable (binary or absent) is replaced by Default so
        // text is never encoded as binary.
        var sourceEncoding = message.SourceMessageEncoding is { } source && MessageEncodingManager.IsConfigurable(source) ? source : MessageEncodingType.Default;

        if (message.MessageEncoding == null)
            return message.Edited
                ? (MessageEncodingManager.EncodeLikeOriginal(message.BodyText, sourceEncoding, original ?? Array.Empty<byte>()), sourceEncoding, null)
                : (original, sourceEncoding, null);

        var encoding = message.MessageEncoding.Value;

        // The requested encoding is checked here, not the source one, because only a caller choice
        // can be refused.
        if (!MessageEncodingManager.IsConfigurable(encoding))
            return (null, encoding, $"A message cannot be sent in the encoding '{encoding}' ({(int)encoding}).");

        return (MessageEncodingManager.EncodeFromString(message.BodyText, encoding), encoding, null);
    }
}
