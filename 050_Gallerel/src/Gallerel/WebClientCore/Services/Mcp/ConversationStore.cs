/*
 * Holds each owner's conversation history in a memory cache with a sliding idle expiry, keyed by
 * owner plus the canonical conversation id. Begin copies the history and records its generation.
 * Complete appends the user and assistant pair only if that generation still matches, so a Forget
 * or a recreated entry in between causes the pair to be dropped. Seed fills a conversation only
 * while it is empty. Every call goes through one lock, and each write trims to the last 50
 * messages.
 */
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// The verbatim history of one conversation.
/// </summary>
/// <remarks>
/// The model's replies hold <see cref="AIContent"/> a transport cannot serialize, so this
/// snapshot is handed over by reference rather than turned into JSON.
/// </remarks>
public sealed record ConversationSnapshot(
    IReadOnlyList<ChatMessage> Turns,
    long Generation);

public sealed class ConversationStore : IConversationStore
{
    /// <summary>
    /// The longest run of exchanges a conversation retains, counted in messages.
    /// </summary>
    /// <remarks>
    /// Trimming from the front keeps the tail the model needs and bounds the input every
    /// turn is billed at; input tokens grow with the length of the retained history, so
    /// unbounded retention is unbounded cost.
    /// </remarks>
    public const int MaxMessages = 50;

    /// <summary>
    /// Ordered ACROSS conversations, not within one.
    /// </summary>
    private static long _nextGeneration;

    /// <summary>
    /// One lock covers every conversation, so the check-then-create in GetOrAdd and the generation
    /// compare in Complete cannot interleave with another call on this store.
    /// </summary>
    private readonly object _gate = new();

    private readonly IMemoryCache _cache;
    private readonly IOptions<AiChatOptions> _options;

    public ConversationStore(IMemoryCache cache, IOptions<AiChatOptions> options)
    {
        _cache = cache;
        _options = options;
    }

    /// <summary>
    /// Whether a handle has the shape of a conversation identifier.
    /// </summary>
    public static bool IsValidId(string? id) => Canonical(id) is not null;

    /// <summary>
    /// A handle's canonical form, so the spellings the platform produces all name the one
    /// conversation.
    /// </summary>
    /// <remarks>
    /// A Guid serializes with hyphens in one form and bare in another, so the same conversation
    /// could otherwise key two entries depending on how its handle was spelled.
    /// </remarks>
    public static string? Canonical(string? id) =>
        Guid.TryParseExact(id, "N", out var guid) || Guid.TryParseExact(id, "D", out guid)
            ? guid.ToString("N")
            : null;

    public bool IsKnown(string owner, string id)
    {
        lock (_gate)
            return _cache.TryGetValue(Key(owner, id), out Conversation? conversation)
                   && conversation!.Turns.Count > 0;
    }

    public ConversationSnapshot Begin(string owner, string id)
    {
        lock (_gate)
        {
            var conversation = GetOrAdd(owner, id);

            // ToList copies the turns, so a later Complete or Forget under the lock does not
            // change the snapshot the caller reads outside it.
            return new(conversation.Turns.ToList(), conversation.Generation);
        }
    }

    public bool Complete(string owner, string id, long generation, ChatMessage userMessage, ChatMessage assistantMessage)
    {
        lock (_gate)
        {
            // Example: Begin returns generation 7, Forget then assigns 9, and Complete with 7
            // returns false and drops the pair. An entry that has expired also returns false here.
            if (!_cache.TryGetValue(Key(owner, id), out Conversation? conversation)
                || conversation!.Generation != generation)
            {
                return false;
            }

            conversation.Turns.Add(userMessage);
            conversation.Turns.Add(assistantMessage);
            Trim(conversation.Turns);

            return true;
        }
    }

    public bool Seed(string owner, string id, IReadOnlyList<ChatMessage> messages)
    {
        lock (_gate)
        {
            var conversation = GetOrAdd(owner, id);
            // A conversation that already has turns is never overwritten by replayed history; the
            // false result tells the caller so.
            if (conversation.Turns.Count > 0)
                return false;

            conversation.Turns.AddRange(messages);
            Trim(conversation.Turns);

            return true;
        }
    }

    public void Forget(string owner, string id)
    {
        lock (_gate)
        {
            if (!_cache.TryGetValue(Key(owner, id), out Conversation? conversation))
                return;

            // The entry stays cached but empty, so IsKnown reports false, and the fresh generation
            // invalidates any turn begun before.
            conversation!.Turns.Clear();
            conversation.Generation = Interlocked.Increment(ref _nextGeneration);
        }
    }

    private Conversation GetOrAdd(string owner, string id)
    {
        var key = Key(owner, id);

        if (_cache.TryGetValue(key, out Conversation? existing))
            return existing!;

        var created = new Conversation();
        _cache.Set(key, created, new MemoryCacheEntryOptions
        {
            SlidingExpiration = _options.Value.ConversationIdleExpiry,
        });

        return created;
    }

    private static void Trim(List<ChatMessage> turns)
    {
        // Removes the oldest messages first: 52 turns lose the first 2, keeping the last 50.
        if (turns.Count > MaxMessages)
            turns.RemoveRange(0, turns.Count - MaxMessages);
    }

    /// <summary>
    /// Hyphenated, bare and differently cased spellings of one Guid reach one key; an id that is
    /// not a Guid is used unchanged.
    /// </summary>
    private static string Key(string owner, string id) =>
        $"assistant-conversation|{owner}|{Canonical(id) ?? id}";

    private sealed class Conversation
    {
        public List<ChatMessage> Turns { get; } = [];

        /// <summary>
        /// The counter is static, so values are unique across every store instance. A conversation
        /// recreated after expiry therefore gets a new value, and a Complete begun before the
        /// eviction cannot write into it.
        /// </summary>
        public long Generation { get; set; } = Interlocked.Increment(ref _nextGeneration);
    }
}
