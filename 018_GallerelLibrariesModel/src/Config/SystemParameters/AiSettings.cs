/*
 * Reads, checks and writes the AI system parameter, a single JSON value that holds a Config
 * object. ParseStrict sends a document with a Config member straight to ConvertNewShape and first
 * rewrites a flat document into that nested shape; Parse wraps ParseStrict so that loading never
 * fails. On save, Merge carries the stored Extra members onto the submitted Config,
 * NormalizeForSaveAsync trims and validates the settings and encrypts the API key through
 * caller-supplied delegates, and ToJson or ToJsonOfStoredFields writes the result. Only
 * NormalizeForSaveAsync calls encrypt, so a plaintext key has to go through it before
 * serialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Libraries.Model.Config.SystemParameters;

/// <summary>
/// Typed view over the AI systemparameter. The database row keeps its single <c>Value</c> JSON field;
/// the API key is returned as a literal <c>PROTECTED_*</c> <c>DataProtection</c> payload when present.
/// WebApi owns encryption/decryption, so this model and the generic SystemParameter forms can handle
/// the value as ordinary text. The shared Config model carries unknown members through
/// <see cref="AiConfig.Extra"/> for forward compatibility.
/// </summary>
public sealed class AiSettings
{
    /// <summary>
    /// Matched ordinally and case-sensitively by IsProtected, so a value starting with "protected_"
    /// counts as plain text.
    /// </summary>
    public const string ProtectedPrefix = "PROTECTED_";

    /// <summary>
    /// Used by NormalizeForSaveAsync whenever the submitted SystemPrompt is null, empty or
    /// whitespace, so a saved value always carries a prompt.
    /// </summary>
    private const string DefaultSystemPrompt =
        "You are a specialized AI assistant for the Gallerel integration monitoring platform.\n" +
        "You help users understand their integrations, monitor views, sources, and system health.\n" +
        "Use the available tools to query Gallerel data when answering questions.\n" +
        "If a question is not related to Gallerel or the available tools, politely explain that\n" +
        "you can only help with Gallerel-related tasks.\n" +
        "Always provide concise, helpful responses.";

    /// <summary>
    /// Initialised so a new instance never has a null Config; the setter still accepts null, which
    /// is why ConvertNewShape and NormalizeForSaveAsync replace null with a default.
    /// </summary>
    public AiConfig Config { get; set; } = new();

    /// <summary>Convenience mirror of <c>Config.Flags</c> for internal service readers.</summary>
    [JsonIgnore]
    public AiFlags Flags => Config.Flags;

    /// <summary>
    /// A null value returns false instead of throwing; the check looks only at the prefix and says
    /// nothing about whether the rest decrypts.
    /// </summary>
    public static bool IsProtected(string value) =>
        value != null
        && value.StartsWith(ProtectedPrefix, StringComparison.Ordinal);

    /// <summary>
    /// Read the stored JSON. Never throws: an absent value, malformed JSON, or a field of the wrong
    /// type yields the all-default settings rather than an error. The AI section must keep working
    /// when its value is missing or damaged (see <see cref="ParseStrict"/> for the save path).
    /// </summary>
    public static AiSettings Parse(string json)
    {
        // Only ArgumentException is caught, because ParseStrict, ConvertNewShape and ReadBool
        // report every problem they detect as that type.
        try
        {
            return ParseStrict(json);
        }
        catch (ArgumentException)
        {
            // A default instance has a Config with default Flags and no API key.
            return new AiSettings();
        }
    }

    /// <summary>
    /// Save-path reader. Accepts the nested model and also converts the previous flat shape, where
    /// the feature flags and the other settings sit at the top level. Thrown for a non-object
    /// document or a field of the wrong type, so the API can reject it (400) instead of saving
    /// something unreadable. Unknown members are ignored.
    /// </summary>
    public static AiSettings ParseStrict(string json)
    {
        // A null, empty or whitespace-only value counts as not configured, not as an error, so
        // clearing the parameter yields the defaults.
        if (json == null || json.Trim().Length == 0)
        {
            return new AiSettings();
        }

        JToken token;
        try
        {
            // Syntax errors come from Json.NET as JsonException and are turned into
            // ArgumentException so callers handle a single exception type.
            token = JToken.Parse(json);
        }
        catch (JsonException exception)
        {
            throw new ArgumentException($"The AI parameter is not valid JSON: {exception.Message}", nameof(json));
        }

        // A valid JSON array or scalar such as "[]" or "42" is refused here, before any shape
        // detection.
        if (token is not JObject root)
        {
            throw new ArgumentException("The AI parameter must be a JSON object.", nameof(json));
        }

        // New shape: a Config object, with unknown members ignored through every level.
        if (root.TryGetValue("Config", out var config))
        {
            // "Config": null is present but is a null JValue, not a JObject, so it is refused and
            // never falls through to the flat-shape conversion.
            if (config is not JObject)
            {
                throw new ArgumentException("Config must be a JSON object.", nameof(json));
            }

            return ConvertNewShape(root);
        }

        // Previous shape: the flat one, with the feature flags at the top level.
        return ConvertLegacyShape(root);
    }

    /// <summary>
    /// Apply a full save over the settings currently stored. A submission states the complete
    /// desired section, so the incoming members are authoritative — but the unknown
    /// <see cref="AiConfig.Extra"/> members are PRESERVED from the store rather than dropped: a
    /// member unknown to THIS release may be exactly what a NEWER release wrote, and silently
    /// deleting it would make a mixed-version save lossy.
    /// </summary>
    public static AiSettings Merge(AiSettings stored, AiConfig incoming)
    {
        // Both arguments are required; a missing submission is an error and does not mean keeping
        // the stored settings.
        if (stored == null)
        {
            throw new ArgumentNullException(nameof(stored));
        }

        if (incoming == null)
        {
            throw new ArgumentNullException(nameof(incoming));
        }

        // merged.Config is the same instance as incoming, so the Flags default and the Extra
        // assignment below also change the caller's object.
        var merged = new AiSettings { Config = incoming };
        // A submission that leaves out Flags gets all flags false instead of a null that later
        // readers of Flags would dereference.
        merged.Config.Flags ??= new AiFlags();

        // Unknown members survive from the store; known members come from the submission itself.
        merged.Config.Extra = stored.Config.Extra;
        return merged;
    }

    /// <summary>
    /// Validate a submission for save, normalise it into canonical form, and enforce the encryption
    /// contract on <see cref="AiConfig.ApiKey"/>.
    ///
    /// The encryption functions are injected rather than referenced: this Model does not take a
    /// dependency on the protection itself, which lives on the server. The caller supplies a delegate
    /// that produces the canonical <c>PROTECTED_*</c> form, so the key is encrypted exactly once, here,
    /// at the save boundary.
    ///
    /// <paramref name="retainedKey"/> is the value the FORM pre-filled with and did not change. That
    /// is the one case where the server already holds the canonical form and sending it back must be
    /// accepted — a form that displayed a previously stored key would otherwise be unable to save at
    /// all. Any OTHER <c>PROTECTED_*</c> string must be recognised by <paramref name="isEncrypted"/>,
    /// or it is refused.
    ///
    /// <para><see cref="AiConfig.Extra"/> is forward-compatibility payload, not server-owned state.
    /// It is deliberately not normalised here because this layer does not know which members are
    /// secrets.</para>
    /// </summary>
    public static async Task<AiSettings> NormalizeForSaveAsync(
        AiSettings settings,
        Func<string, Task<string>> encrypt,
        Func<string, Task<bool>> isEncrypted,
        string? retainedKey)
    {
        if (settings == null)
        {
            throw new ArgumentNullException(nameof(settings));
        }

        if (encrypt == null)
        {
            throw new ArgumentNullException(nameof(encrypt));
        }

        if (isEncrypted == null)
        {
            throw new ArgumentNullException(nameof(isEncrypted));
        }

        // Null sections are filled first so the trimming and validation below can assume an object
        // exists.
        settings.Config ??= new AiConfig();
        var config = settings.Config;
        config.Flags ??= new AiFlags();

        // Provider and Model are trimmed but never become null, so the ordinal membership test and
        // the Length check below always have a string; " Ollama " becomes "Ollama".
        config.Provider = (config.Provider ?? string.Empty).Trim();
        config.Model = (config.Model ?? string.Empty).Trim();
        // Blank turns whitespace-only optional fields into null, so the null checks below treat "
        // " the same as a missing value.
        config.Endpoint = Blank(config.Endpoint);
        config.DeploymentName = Blank(config.DeploymentName);
        config.ReasoningEffort = Blank(config.ReasoningEffort);
        config.McpServerScope = Blank(config.McpServerScope);
        config.SystemPrompt = string.IsNullOrWhiteSpace(config.SystemPrompt)
            ? DefaultSystemPrompt
            : config.SystemPrompt.Trim();

        // The comparison is ordinal, so the case must match a listed provider exactly.
        if (!AiProviders.All.Contains(config.Provider, StringComparer.Ordinal))
        {
            throw new ArgumentException($"Provider must be one of {string.Join(", ", AiProviders.All)}.", nameof(config.Provider));
        }

        if (config.Model.Length == 0)
        {
            throw new ArgumentException("Model is required.", nameof(config.Model));
        }

        // Checked after Blank, so a whitespace-only Endpoint counts as missing for these three
        // providers.
        if ((config.Provider == "Ollama" ||
             config.Provider == "AzureOpenAI" ||
             config.Provider == "OpenAICompatible") &&
            config.Endpoint == null)
        {
            throw new ArgumentException($"Endpoint is required for provider {config.Provider}.", nameof(config.Endpoint));
        }

        if (config.Endpoint != null &&
            (!Uri.TryCreate(config.Endpoint, UriKind.Absolute, out var endpoint) ||
             (endpoint.Scheme != Uri.UriSchemeHttp && endpoint.Scheme != Uri.UriSchemeHttps)))
        {
            throw new ArgumentException("Endpoint must be an absolute http or https URL.", nameof(config.Endpoint));
        }

        // These two checks make DeploymentName present exactly when the provider is AzureOpenAI.
        if (config.Provider == "AzureOpenAI" && config.DeploymentName == null)
        {
            throw new ArgumentException("DeploymentName is required for Azure OpenAI.", nameof(config.DeploymentName));
        }

        if (config.Provider != "AzureOpenAI" && config.DeploymentName != null)
        {
            throw new ArgumentException("DeploymentName applies to Azure OpenAI only.", nameof(config.DeploymentName));
        }

        if (config.ReasoningEffort != null &&
            !AiReasoningEfforts.All.Contains(config.ReasoningEffort, StringComparer.Ordinal))
        {
            throw new ArgumentException(
                $"ReasoningEffort must be empty or one of {string.Join(", ", AiReasoningEfforts.All)}.",
                nameof(config.ReasoningEffort));
        }

        // The key is handled only after every other check has passed, so encrypt and isEncrypted
        // are never called for a submission that is then refused; a blank key becomes null and
        // clears the stored key.
        var key = Blank(config.ApiKey);
        // The key is kept unchanged only when it matches, ordinally, a retained value that itself
        // has the PROTECTED_ prefix; a retained plain value never skips encryption.
        var retainedUnchanged = key != null && retainedKey != null &&
            IsProtected(retainedKey) && string.Equals(key, retainedKey, StringComparison.Ordinal);

        if (key != null && !retainedUnchanged)
        {
            // A prefixed value that was not pre-filled is kept only if the caller's isEncrypted
            // accepts it, so typing a PROTECTED_ string is never stored as if it were a valid
            // encrypted value.
            if (IsProtected(key))
            {
                if (!await isEncrypted(key).ConfigureAwait(false))
                {
                    throw new ArgumentException(
                        $"ApiKey must not start with {ProtectedPrefix}: that prefix is reserved for the stored, encrypted value.",
                        nameof(config.ApiKey));
                }
            }
            else
            {
                // Plain text is replaced by the delegate's result, and the plaintext is not stored
                // on the config.
                key = await encrypt(key).ConfigureAwait(false);
            }
        }

        config.ApiKey = key;
        return settings;
    }

    /// <summary>
    /// Needs-Reencryption detection for ApiKey — after a change of certificate, previously-
    /// encrypted values must be detected so the admin knows to re-save. If the cert thumbprint
    /// baked into the encrypted payload doesn't match, the value is effectively opaque and the
    /// user has to re-enter it.
    /// </summary>
    public bool NeedsReEncryption(string thumbprint)
    {
        // Returns false when there is no thumbprint, no key or an unprefixed key, so only stored
        // encrypted keys can be flagged.
        var key = Config.ApiKey;
        if (string.IsNullOrEmpty(thumbprint) || key == null || !IsProtected(key))
        {
            return false;
        }

        // A plain substring search that ignores case: the thumbprint "AB12" is found in
        // "PROTECTED_…ab12…", so that key does not need re-encryption.
        return key.IndexOf(thumbprint, StringComparison.OrdinalIgnoreCase) < 0;
    }

    /// <summary>
    /// Serialize back to the JSON shape stored in DB. Secret properties arrive already encrypted
    /// from the save handler, so this never touches plaintext.
    /// </summary>
    public string ToJson() => JsonConvert.SerializeObject(this, Formatting.Indented);

    /// <summary>
    /// Serialize this model, keeping only those <c>Config</c> members that the <c>Config</c> object
    /// of <paramref name="storedJson"/> also carries (matched case-insensitively). When the stored
    /// value is absent, unreadable or has no <c>Config</c> object, the full projection is returned.
    /// </summary>
    public string ToJsonOfStoredFields(string? storedJson)
    {
        // Starts from the full serialization; only the top-level Flags mirror is left out because
        // of JsonIgnore.
        var projection = JObject.Parse(ToJson());

        JObject? storedObject = null;
        try
        {
            storedObject = string.IsNullOrWhiteSpace(storedJson)
                ? null
                : JToken.Parse(storedJson) as JObject;
        }
        catch (JsonException)
        {
            // Stored JSON is not parseable — fall back to the form-shape projection.
        }

        // A stored value that is a valid non-object, or an object without a Config object, leaves
        // this null, and the full projection is returned.
        storedObject = storedObject?["Config"] as JObject;

        if (storedObject != null && projection["Config"] is JObject configProjection)
        {
            // ToList takes a copy because properties are removed while iterating. With a stored
            // Config holding only "provider" and "Model", just Provider and Model survive, and
            // Flags is dropped as well.
            foreach (var property in configProjection.Properties().ToList())
            {
                if (storedObject.Property(property.Name, StringComparison.OrdinalIgnoreCase) == null)
                {
                    property.Remove();
                }
            }
        }

        return projection.ToString(Formatting.Indented);
    }

    /// <summary>
    /// Shared end point of both shapes; every member that is present must bind to its declared
    /// type, or the call throws ArgumentException.
    /// </summary>
    private static AiSettings ConvertNewShape(JObject root)
    {
        AiSettings? parsed;
        try
        {
            // A wrong-typed field such as "Flags": "yes" makes Json.NET throw JsonException, which
            // is wrapped below so Parse can fall back to defaults.
            parsed = root.ToObject<AiSettings>(StrictSerializer);
        }
        catch (JsonException exception)
        {
            throw new ArgumentException($"The AI parameter has a field of the wrong type: {exception.Message}", "json");
        }

        // A null result is refused instead of returning null to callers that expect an instance.
        if (parsed == null)
        {
            throw new ArgumentException("The AI parameter could not be read.", "json");
        }

        // Members missing from the document leave Config or Flags null, so defaults are filled in
        // to give every caller non-null sections.
        parsed.Config ??= new AiConfig();
        parsed.Config.Flags ??= new AiFlags();
        return parsed;
    }

    /// <summary>
    /// Convert the flat shape (feature flags and settings at the top level) into the nested target
    /// shape before handing it to <see cref="ConvertNewShape"/>. This exists so historical source and
    /// already-saved database rows remain readable while the form moves to one canonical Config object.
    /// </summary>
    private static AiSettings ConvertLegacyShape(JObject root)
    {
        // Each flag comes from the top level through ReadBool.
        // {"EnableMcpChat":"true","Model":"m"} becomes a Config holding Model "m" and Flags with
        // EnableMcpChat true and the other two false.
        var flags = new JObject
        {
            [FlagKeys[0]] = ReadBool(root, FlagKeys[0]),
            [FlagKeys[1]] = ReadBool(root, FlagKeys[1]),
            [FlagKeys[2]] = ReadBool(root, FlagKeys[2]),
        };

        var config = new JObject
        {
            ["Flags"] = flags,
        };

        // Every other top-level member is carried into the nested Config.
        foreach (var property in root.Properties())
        {
            // Flag keys are left out because they already moved into Flags; a top-level "Flags"
            // member is dropped, so it never replaces the flags built above.
            if (Array.IndexOf(FlagKeys, property.Name) < 0 && property.Name != "Flags")
            {
                // Each value is attached as it stands, with no type check, so a wrong type is only
                // reported when ConvertNewShape binds it.
                config[property.Name] = property.Value;
            }
        }

        // The rebuilt document always has an object Config, so it takes the same binding path as
        // the nested shape.
        return ConvertNewShape(new JObject { ["Config"] = config });
    }

    /// <summary>
    /// A missing or null flag reads as false, and a JSON boolean is returned as it is.
    /// </summary>
    private static bool ReadBool(JObject root, string name)
    {
        var token = root[name];
        if (token == null || token.Type == JTokenType.Null)
        {
            return false;
        }

        if (token is JValue value)
        {
            if (value.Type == JTokenType.Boolean)
            {
                return value.Value<bool>();
            }

            // bool.TryParse ignores case and surrounding whitespace, so "TRUE" and " false " are
            // accepted; other strings and numbers read as false.
            if (value.Type == JTokenType.String && bool.TryParse(value.Value<string>(), out var parsed))
            {
                return parsed;
            }

            return false;
        }

        // Only objects and arrays reach this point, and they are refused.
        throw new ArgumentException($"{name} must be a boolean.", "json");
    }

    /// <summary>
    /// Trims a value and maps whitespace-only text to null: "  x " becomes "x" and "   " becomes
    /// null.
    /// </summary>
    private static string? Blank(string? value)
    {
        if (value == null)
        {
            return null;
        }

        var trimmed = value.Trim();
        return trimmed.Length == 0 ? null : trimmed;
    }

    /// <summary>
    /// The three legacy top-level flag names, read in this order by ConvertLegacyShape.
    /// </summary>
    private static readonly string[] FlagKeys = { "EnableMcpChat", "EnableDiagramAiAssistance", "EnableAiForBizTalk" };

    /// <summary>
    /// Unknown members are ignored without an error; a wrong type still throws during binding.
    /// </summary>
    private static readonly JsonSerializer StrictSerializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        MissingMemberHandling = MissingMemberHandling.Ignore
    });
}
