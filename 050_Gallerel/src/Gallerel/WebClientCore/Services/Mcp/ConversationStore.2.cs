using Microsoft.Extensions.AI;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Keeps each user's assistant conversations between requests.
///
/// Keyed by the signed-in user and a conversation id chosen by the client, so one user's
/// conversation is never reachable by another.
/// </summary>
public sealed class ConversationStore : IConversationStore
{
    /// <summary>
    /// Bounds memory and bounds what is sent to the model each turn.
    /// </summary>
    public const int MaxMessages = 50;

    /// <summary>
    /// Static, so generations are unique across every store instance and every conversation; a
    /// recreated conversation never reuses an old number.
    /// </summary>
    private static long _nextGeneration;

    private readonly IMemoryCache cache;
    private readonly IOptions<AiChatOptions> options;
    /// <summary>
    /// One lock for all conversations: the check of the cache entry and the change to its list must
    /// happen together, and the lists themselves are not thread-safe.
    /// </summary>
    private readonly object _gate = new();

    public ConversationStore(IMemoryCache cache, IOptions<AiChatOptions> options)
    {
        this.cache = cache;
        this.options = options;
    }

    public static bool IsValidId(string? id) => Canonical(id) is not null;

    // N and D spell the same identifier. Canonicalise at every boundary.
    public static string? Canonical(string? id)
    {
        return Guid.TryParseExact(id, "N", out var guid) || Guid.TryParseExact(id, "D", out guid)
            ? guid.ToString("N")
            : null;
    }

    // True only for a conversation with turns to replay; an entry without turns does
    // not count.
    public bool IsKnown(string owner, string id)
    {
        lock (_gate)
        {
            // A conversation that has been forgotten stays in the cache with an empty list, which
            // is why an entry alone is not enough.
            return cache.TryGetValue<Conversation>(Key(owner, id), out var conversation)
                && conversation.Turns.Count > 0;
        }
    }

    // A copy, so the turn works from a stable view while other requests change the
    // conversation.
    public ConversationSnapshot Begin(string owner, string id)
    {
        lock (_gate)
        {
            var conversation = GetOrAdd(owner, id);
            return new ConversationSnapshot(conversation.Turns.ToList(), conversation.Generation);
        }
    }

    public bool Complete(string owner, string id, long generation, ChatMessage userMessage, ChatMessage assistantMessage)
    {
        lock (_gate)
        {
            // Fails if the entry expired or Forget ran since Begin, since either gives a different
            // generation or no entry; the turn's messages are then dropped rather than written
            // into a cleared conversation.
            if (!cache.TryGetValue<Conversation>(Key(owner, id), out var conversation)
                || conversation.Generation != generation)
            {
                return false;
            }

            conversation.Turns.Add(userMessage);
            conversation.Turns.Add(assistantMessage);
            // Adding two and trimming keeps at most 50; with 50 already held, the two oldest are
            // removed.
            Trim(conversation.Turns);
            return true;
        }
    }

    // Seeding only fills an empty conversation - it never overwrites a live one.
    public bool Seed(string owner, string id, IReadOnlyList<ChatMessage> messages)
    {
        lock (_gate)
        {
            var conversation = GetOrAdd(owner, id);
            // A conversation with any turns refuses the seed, so a replayed history cannot replace
            // what the server already holds.
            if (conversation.Turns.Count > 0)
            {
                return false;
            }

            conversation.Turns.AddRange(messages);
            Trim(conversation.Turns);
            return true;
        }
    }

    public void Forget(string owner, string id)
    {
        lock (_gate)
        {
            if (cache.TryGetValue<Conversation>(Key(owner, id), out var conversation))
            {
                conversation.Turns.Clear();
                // A new generation makes any snapshot taken before the clear fail its Complete.
                conversation.Generation = Interlocked.Increment(ref _nextGeneration);
            }
        }
    }

    private Conversation GetOrAdd(string owner, string id)
    {
        var key = Key(owner, id);
        if (cache.TryGetValue<Conversation>(key, out var conversation))
        {
            return conversation;
        }

        conversation = new Conversation();
        // The idle expiry slides, so each read through TryGetValue keeps the conversation alive.
        cache.Set(key, conversation, new MemoryCacheEntryOptions
        {
            SlidingExpiration = options.Value.ConversationIdleExpiry,
        });

        return conversation;
    }

    private static void Trim(List<ChatMessage> turns)
    {
        if (turns.Count > MaxMessages)
        {
            // Drops from the front, so the newest messages survive; 53 turns lose the first 3.
            turns.RemoveRange(0, turns.Count - MaxMessages);
        }
    }

    // The id is a client-generated GUID string; the owner partition makes it unique per
    // user. Canonicalised, so every spelling of the same identifier is one conversation.
    private static string Key(string owner, string id) => $"assistant-conversation|{owner}|{Canonical(id) ?? id}";

    private sealed class Conversation
    {
        public List<ChatMessage> Turns { get; } = [];

        public long Generation { get; set; } = Interlocked.Increment(ref _nextGeneration);
    }
}
