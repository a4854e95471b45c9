/*
 * Chooses the bytes to send when replaying one stored repair message, and the encoding reported
 * with them. Build tries its cases in order: a raw body with no text copy, no chosen encoding and
 * unedited, no chosen encoding but edited, a chosen encoding that is not configurable, and finally
 * a configurable chosen encoding. Only the refusal case sets Error, and it leaves Body null.
 */
using System;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.MessageControl;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Helpers;

/// <summary>
/// Builds the body used to replay one entry of a stored repair message: the original text,
/// the original binary, an explicitly chosen encoding, or a refusal.
/// </summary>
public static class RepairBodyHelper
{
  /// <summary>
  /// Builds the outbound body. <paramref name="original"/> is the stored <c>RawBody</c> when
  /// present, otherwise the legacy body bytes. Returns the bytes plus the encoding that was
  /// sent, or an error when the chosen encoding cannot carry the body.
  /// </summary>
  public static (byte[] Body, MessageEncodingType SentAs, string Error) Build(
    MessageToBase message,
    byte[] original)
  {
    // Messages without a text copy are sent as their raw body.
    if (message.BodyText == null && message.Body != null)
    {
      // This is reported as Original even when SourceMessageEncoding is set, and the original
      // parameter is ignored.
      return (message.Body, MessageEncodingType.Original, null);
    }

    // Which encoding the stored copy of the body would be read back with, for the "send the
    // body as it is" decision. Unknown falls back to binary.
    var originalEncoding = message.SourceMessageEncoding.HasValue &&
                           MessageEncodingManager.IsConfigurable(message.SourceMessageEncoding.Value)
      ? message.SourceMessageEncoding.Value
      : MessageEncodingType.Original;

    // A null MessageEncoding means the user picked no encoding, so the source encoding decides.
    if (!message.MessageEncoding.HasValue)
    {
      if (!message.Edited)
      {
        // Untouched: send the stored bytes as they are.
        return (original, originalEncoding, null);
      }

      // Edited only: rebuild the body in its original encoding.
      var reproduced = MessageEncodingManager.EncodeLikeOriginal(
        message.BodyText,
        originalEncoding,
        original ?? Array.Empty<byte>());
      // The reported encoding is originalEncoding, so an unknown or non-configurable source
      // encoding is reported as Original.
      return (reproduced, originalEncoding, null);
    }

    // The user chose an encoding, edited or not.
    var chosen = message.MessageEncoding.Value;

    if (!MessageEncodingManager.IsConfigurable(chosen))
    {
      // Callers must check Error before using Body, since Body is null here. The message shows
      // both the enum name and its numeric value.
      return (
        null,
        chosen,
        $"A message cannot be sent in the encoding '{chosen}' ({(int)chosen}).");
    }

    // Only BodyText is encoded; the stored original bytes play no part when an encoding was
    // chosen.
    var encoded = MessageEncodingManager.EncodeFromString(message.BodyText, chosen);
    return (encoded, chosen, null);
  }
}
