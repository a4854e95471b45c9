/*
 * Converts tool-call results in chat history to and from a recorded kind plus JSON value, so each
 * result can be rebuilt as the same kind of object. Encode works on copies: it returns each
 * message that has no function result as is and rebuilds only those that do. Decode works in
 * place: it overwrites the Result of every function result. Decode therefore expects each Result
 * to still hold the encoded JSON object that Encode produced.
 */
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.AI;

namespace Gallerel.AiGateway;

/// <summary>
/// Serializes tool results without pretending every CLR object is JSON.
/// The adapter that owns a call decodes it back from the recorded type.
/// </summary>
public static class AiGatewayResults
{
    public const string NullKind = "null";
    public const string StringKind = "string";
    public const string JsonKind = "json";
    public const string ContentKind = "content";
    public const string ContentsKind = "contents";

    /// <summary>
    /// Cloned so the element stays valid on its own after the parsed document is gone. It is
    /// returned when a JSON kind carries no value.
    /// </summary>
    private static readonly JsonElement JsonNull = JsonDocument.Parse("null").RootElement.Clone();

    public static List<ChatMessage> Encode(IEnumerable<ChatMessage> messages)
    {
        ArgumentNullException.ThrowIfNull(messages);

        return messages.Select(message =>
        {
            if (!message.Contents.Any(static content => content is FunctionResultContent))
            {
                return message;
            }

            // Only function results are re-encoded; every other content item is passed into the
            // new message unchanged.
            return CopyWith(message, message.Contents.Select(static content =>
                content is FunctionResultContent result ? EncodeResult(result) : content));
        }).ToList();
    }

    public static void Decode(IEnumerable<ChatMessage> messages)
    {
        ArgumentNullException.ThrowIfNull(messages);

        foreach (var message in messages)
        {
            foreach (var result in message.Contents.OfType<FunctionResultContent>())
            {
                result.Result = DecodeResult(result.Result);
            }
        }
    }

    private static ChatMessage CopyWith(ChatMessage message, IEnumerable<AIContent> contents)
    {
        // The AdditionalProperties dictionary is shared with the source message by reference, not
        // copied.
        return new ChatMessage(message.Role, contents.ToList())
        {
            AuthorName = message.AuthorName,
            CreatedAt = message.CreatedAt,
            MessageId = message.MessageId,
            AdditionalProperties = message.AdditionalProperties
        };
    }

    private static FunctionResultContent EncodeResult(FunctionResultContent result)
    {
        var encoded = new FunctionResultContent(result.CallId, Encode(result.Result))
        {
            Exception = result.Exception,
            AdditionalProperties = result.AdditionalProperties
        };

        return encoded;
    }

    private static AiGatewayResult Encode(object? value)
    {
        // Case order matters: AIContent is tested before IEnumerable<AIContent>. The fallback
        // serializes with the runtime type, so a derived object keeps its own properties.
        return value switch
        {
            null => new AiGatewayResult(NullKind, null),
            string text => new AiGatewayResult(StringKind, JsonSerializer.SerializeToElement(text, AiGatewayJson.Options)),
            JsonElement element => new AiGatewayResult(JsonKind, element.Clone()),
            AIContent content => new AiGatewayResult(ContentKind, JsonSerializer.SerializeToElement(content, AiGatewayJson.Options)),
            IEnumerable<AIContent> contents => new AiGatewayResult(ContentsKind,
                JsonSerializer.SerializeToElement(contents.ToArray(), AiGatewayJson.Options)),
            _ => new AiGatewayResult(JsonKind, JsonSerializer.SerializeToElement(value, value.GetType(), AiGatewayJson.Options))
        };
    }

    private static object? DecodeResult(object? wire)
    {
        // A null result, a bare string or a JSON array is rejected here, since only an encoded
        // object records a kind.
        if (wire is not JsonElement element || element.ValueKind != JsonValueKind.Object)
        {
            throw new ArgumentException("A function result carries no result kind.");
        }

        AiGatewayResult? result;
        try
        {
            result = JsonSerializer.Deserialize<AiGatewayResult>(element, AiGatewayJson.Options);
        }
        catch (JsonException ex)
        {
            throw new ArgumentException($"A function result's kind cannot be read: {ex.Message}", ex);
        }

        var value = result?.Value;

        // Kind and value must agree. A string kind with the JSON string "hi" returns "hi", but a
        // string kind with a number value throws. A JSON kind with no value returns a JSON null
        // element, so it stays distinct from the null kind.
        return result?.Kind switch
        {
            NullKind => null,
            StringKind when value is { ValueKind: JsonValueKind.String } => value.Value.GetString(),
            JsonKind => value ?? JsonNull,
            ContentKind when value is not null => value.Value.Deserialize<AIContent>(AiGatewayJson.Options),
            ContentsKind when value is { ValueKind: JsonValueKind.Array } => value.Value.Deserialize<AIContent[]>(AiGatewayJson.Options),
            _ => throw new ArgumentException($"A function result has an unknown kind '{result?.Kind}' or no value.")
        };
    }
}
