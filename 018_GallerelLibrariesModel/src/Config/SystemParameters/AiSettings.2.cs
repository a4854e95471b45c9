using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    /// <summary>
    /// AI integration settings <b>configuration</b>, as stored in the <c>AI</c> configuration.
    ///
    /// Stored shape:
    /// <code>{ "Config": { "Flags": { ... }, ... } }</code>
    /// </summary>
    /// <remarks>
    /// SECURITY: <see cref="AiConfig.ApiKey"/> is encrypted at rest. <see cref="NormalizeForSaveAsync"/> encrypts an incoming plaintext key
    /// (encrypted-entity convention: PROTECTED_ + Base64 UTF-8 + certificate thumbprint) and keeps a key that is already in that form.
    /// </remarks>
    public sealed class AiSettings
    {
        /// <summary>
        /// Prefix that marks a value as an already-encrypted entity
        /// (<c>PROTECTED_</c> + Base64 UTF-8 plaintext + certificate thumbprint).
        /// A value that already begins with this prefix is treated as encrypted and re-saved as-is.
        /// </summary>
        public const string ProtectedPrefix = "PROTECTED_";

        /// <summary>
        /// The legacy flat boolean shape, relocated by <see cref="ConvertLegacyShape"/>.
        /// </summary>
        private static readonly string[] FlagKeys = { "EnableMcpChat", "EnableDiagramAiAssistance", "EnableAiForBizTalk" };

        /// <summary>
        /// Serializer used to materialise the stored envelope; unknown members are ignored
        /// (unmapped members of <c>Config</c> are collected in <see cref="AiConfig.Extra"/>).
        /// </summary>
        private static readonly JsonSerializer StrictSerializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
        });

        /// <summary>
        /// The persisted configuration: a nested envelope with
        /// <c>Flags</c> and <c>Config</c>.
        /// </summary>
        public AiConfig Config { get; set; } = new AiConfig();

        /// <summary>
        /// Convenience accessor for the feature flags held in <see cref="Config"/>.
        /// </summary>
        [JsonIgnore]
        public AiFlags Flags
        {
            // Config is never null after Parse or NormalizeForSaveAsync, but a caller that assigns
            // Config = null directly will get a NullReferenceException here.
            get { return this.Config.Flags; }
        }

        /// <summary>
        /// True when <paramref name="value"/> already carries the encrypted-entity prefix.
        /// </summary>
        public static bool IsProtected(string value)
        {
            // The prefix check is ordinal and case-sensitive, so "protected_..." counts as
            // plaintext and will be encrypted on save.
            return value != null && value.StartsWith(ProtectedPrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// Parses the stored JSON into a nested <see cref="AiSettings"/> using <see cref="ParseStrict(string)"/>.
        /// Any <see cref="ArgumentException"/> raised for malformed JSON, a wrong shape or a type mismatch
        /// yields the default settings instead.
        /// </summary>
        public static AiSettings Parse(string json)
        {
            // Only ArgumentException falls back to defaults; the ArgumentException that
            // ParseStrict builds from JsonException is the only path for malformed or wrong-typed
            // input, so any other exception type still propagates.
            try
            {
                return ParseStrict(json);
            }
            catch (ArgumentException)
            {
                return new AiSettings();
            }
        }

        /// <summary>
        /// Strict variant of <see cref="Parse"/> that rejects (throws) on a shape
        /// violation: malformed JSON, a non-object document, a <c>Config</c>
        /// section that is not an object, or a field of the wrong type. Empty/whitespace input yields the defaults.
        /// </summary>
        public static AiSettings ParseStrict(string json)
        {
            // Null, empty and whitespace-only input all give the defaults, which include the
            // Ollama provider at localhost:11434 and the built-in prompt.
            if (json == null || json.Trim().Length == 0)
            {
                return new AiSettings();
            }

            JToken document;
            try
            {
                document = JToken.Parse(json);
            }
            catch (JsonException exception)
            {
                throw new ArgumentException("The AI parameter is not valid JSON: " + exception.Message, "json");
            }

            JObject root = document as JObject;
            if (root == null)
            {
                throw new ArgumentException("The AI parameter must be a JSON object.", "json");
            }

            JToken config;
            // The lookup is case-sensitive, so a root holding "config" in lowercase is treated as
            // the legacy flat shape and ends up nested under Config.
            if (root.TryGetValue("Config", out config))
            {
                // New shape: {"Config":{...}} is the stored envelope (Flags +
                // Config). Missing sections are materialised as empty and a
                // wrong-typed member is rejected.
                if (!(config is JObject))
                {
                    throw new ArgumentException("Config must be a JSON object.", "json");
                }

                // The whole root is deserialised, not just the Config token, so any root members
                // beside Config are dropped by MissingMemberHandling.Ignore.
                return ConvertNewShape(root);
            }

            // Any object without a Config member, including {}, is treated as legacy; {} yields
            // all three flags false with default config values.
            return ConvertLegacyShape(root);
        }

        /// <summary>
        /// Merges an incoming <see cref="AiConfig"/> over the stored configuration,
        /// preserving only <c>Config.Extra</c>.
        ///
        /// Every optional field carries any value, including "unset" from the incoming document.
        ///
        /// <c>Config.ApiKey</c> is ALWAYS the incoming value, so the stored key is overwritable and clearable.
        /// </summary>
        public static AiSettings Merge(AiSettings stored, AiConfig incoming)
        {
            if (stored == null)
            {
                throw new ArgumentNullException("stored");
            }

            if (incoming == null)
            {
                throw new ArgumentNullException("incoming");
            }

            // The incoming object is adopted by reference, so later edits to merged.Config also
            // change the caller's incoming instance.
            AiSettings merged = new AiSettings { Config = incoming };
            if (merged.Config.Flags == null)
            {
                merged.Config.Flags = new AiFlags();
            }

            // Preserve only the unmapped Config.Extra bag from the stored Config.
            merged.Config.Extra = stored.Config.Extra;
            return merged;
        }

        /// <summary>
        /// Normalizes an incoming document and encrypts its API key, exactly once, at this save boundary:
        /// <list type="bullet">
        /// <item>A plaintext non-blank <c>Config.ApiKey</c> is encrypted via <paramref name="encrypt"/> before it is stored.</item>
        /// <item>An already-encrypted key (
        /// <see cref="IsProtected"/> and, according to the <paramref name="isEncrypted"/> predicate, a valid certificate-bound envelope) is left BYTE-IDENTICAL.</item>
        /// <item>A <c>PROTECTED_</c> value that is the retained edit
        /// round-trip (<paramref name="retainedKey"/>) is left byte-identical.</item>
        /// <item>A <c>PROTECTED_</c> value that is NOT a valid encrypted envelope (a forged prefix) is refused rather than persisted.</item>
        /// </list>
        /// <c>Config.ApiKey</c> is always the incoming value: a blank/absent key clears it. Also normalises
        /// <c>Config.SystemPrompt</c> (falls back to the built-in prompt when blank) and trims the
        /// other text fields.
        /// </summary>
        /// <param name="settings">The parsed incoming document.</param>
        /// <param name="encrypt">Asynchronously encrypts a plaintext value into the stored certificate-bound envelope, invoked ONLY for a plaintext key.</param>
        /// <param name="isEncrypted">Asynchronously asks the server whether a <c>PROTECTED_</c> value is an envelope this server can own.</param>
        /// <param name="retainedKey">The stored key the editor still holds, or <c>null</c> if unknown. A <c>PROTECTED_</c> value exactly equal to this is the
        /// retained round-trip and is preserved; any other <c>PROTECTED_</c> value is adjudicated by
        /// <paramref name="isEncrypted"/>.</param>
        /// <exception cref="ArgumentException">
        /// A normalisation rule is violated: required <c>Provider</c>/<c>Model</c> missing, an
        /// unknown provider or reasoning effort, an <c>Endpoint</c> that is missing where the provider requires it or is not an absolute
        /// http(s) URL, a <c>DeploymentName</c> that is missing for <c>AzureOpenAI</c> or present for another provider, or a non-encrypted <c>ApiKey</c> that begins with
        /// <see cref="ProtectedPrefix"/>.
        /// </exception>
        public static async Task<AiSettings> NormalizeForSaveAsync(AiSettings settings, Func<string, Task<string>> encrypt, Func<string, Task<bool>> isEncrypted, string retainedKey)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            if (encrypt == null)
            {
                throw new ArgumentNullException("encrypt");
            }

            if (isEncrypted == null)
            {
                throw new ArgumentNullException("isEncrypted");
            }

            // Materialise the nested sections so a caller that
            // constructed AiSettings directly (never via Parse) still never sees a null.
            AiConfig config;
            if (settings.Config == null)
            {
                settings.Config = new AiConfig();
            }

            config = settings.Config;
            if (config.Flags == null)
            {
                config.Flags = new AiFlags();
            }

            // Provider and Model become empty strings rather than null, so the checks below can
            // compare and measure them without null checks.
            config.Provider = (config.Provider ?? string.Empty).Trim();
            config.Model = (config.Model ?? string.Empty).Trim();
            config.Endpoint = Blank(config.Endpoint);
            config.DeploymentName = Blank(config.DeploymentName);
            config.ReasoningEffort = Blank(config.ReasoningEffort);
            config.McpServerScope = Blank(config.McpServerScope);
            // A blank prompt is replaced by the default rather than stored absent, so SystemPrompt
            // is never null after a save.
            config.SystemPrompt = string.IsNullOrWhiteSpace(config.SystemPrompt) ? AiConfig.DefaultSystemPrompt : config.SystemPrompt.Trim();

            // A document that cannot run any request is refused here:
            // an unknown provider, a missing model, or a provider whose endpoint shape is not met.
            if (!AiProviders.All.Contains(config.Provider, StringComparer.Ordinal))
            {
                // The comparison is ordinal, so "ollama" is rejected even though "Ollama" is
                // accepted.
                throw new ArgumentException("Provider must be one of " + string.Join(", ", AiProviders.All) + ".", "Provider");
            }

            if (config.Model.Length == 0)
            {
                throw new ArgumentException("Model is required.", "Model");
            }

            // Only OpenAI may omit Endpoint. Because Blank has already run, an endpoint of only
            // whitespace counts as missing here.
            if ((config.Provider == AiProviders.Ollama
                    || config.Provider == AiProviders.AzureOpenAI
                    || config.Provider == AiProviders.OpenAICompatible)
                && config.Endpoint == null)
            {
                throw new ArgumentException("Endpoint is required for provider " + config.Provider + ".", "Endpoint");
            }

            if (config.Endpoint != null)
            {
                Uri endpoint;
                if (!Uri.TryCreate(config.Endpoint, UriKind.Absolute, out endpoint)
                    || (endpoint.Scheme != Uri.UriSchemeHttp && endpoint.Scheme != Uri.UriSchemeHttps))
                {
                    throw new ArgumentException("Endpoint must be an absolute http or https URL.", "Endpoint");
                }
            }

            // Both DeploymentName checks together mean the field is present exactly when the
            // provider is AzureOpenAI.
            if (config.Provider == AiProviders.AzureOpenAI && config.DeploymentName == null)
            {
                throw new ArgumentException("DeploymentName is required for Azure OpenAI.", "DeploymentName");
            }

            if (config.Provider != AiProviders.AzureOpenAI && config.DeploymentName != null)
            {
                throw new ArgumentException("DeploymentName applies to Azure OpenAI only.", "DeploymentName");
            }

            if (config.ReasoningEffort != null && !AiReasoningEfforts.All.Contains(config.ReasoningEffort, StringComparer.Ordinal))
            {
                throw new ArgumentException("ReasoningEffort must be empty or one of " + string.Join(", ", AiReasoningEfforts.All) + ".", "ReasoningEffort");
            }

            // A blank key becomes null, and null skips encryption below, so an empty ApiKey field
            // clears the stored key.
            string key = Blank(config.ApiKey);

            // The editor round-trips the stored envelope it was handed: that value is preserved byte-for-byte.
            // Any OTHER PROTECTED_ value is checked through isEncrypted.
            bool retained = key != null
                && retainedKey != null
                && IsProtected(retainedKey)
                && string.Equals(key, retainedKey, StringComparison.Ordinal);
            if (key != null && !retained)
            {
                if (IsProtected(key))
                {
                    // Only a PROTECTED_ value that is neither the retained key nor confirmed by
                    // the server is rejected, so a forged prefix is refused rather than saved.
                    if (!await isEncrypted(key).ConfigureAwait(false))
                    {
                        throw new ArgumentException("ApiKey must not start with " + ProtectedPrefix + ": that prefix is reserved for the stored, encrypted value.", "ApiKey");
                    }

                    // A server-owned envelope passes through byte-for-byte.
                }
                else
                {
                    // encrypt runs at most once per call and only for plaintext, so a value that
                    // is already encrypted is never wrapped a second time.
                    key = await encrypt(key).ConfigureAwait(false);
                }
            }

            // This assignment runs on every path, so the stored key is always the normalised
            // incoming value: encrypted, passed through unchanged, or null.
            config.ApiKey = key;
            return settings;
        }

        /// <summary>
        /// True when the stored API key is protected material that is not bound to the owning certificate thumbprint.
        /// An empty key needs no conversion.
        /// </summary>
        /// <param name="thumbprint">Certificate thumbprint, expected in uppercase.</param>
        public bool NeedsReEncryption(string thumbprint)
        {
            string key = this.Config.ApiKey;
            // A null or empty thumbprint returns false, and a plaintext key is not reported here
            // even though it is unprotected.
            if (string.IsNullOrEmpty(thumbprint) || key == null || !IsProtected(key))
            {
                return false;
            }

            // This is a substring search that ignores case, so the thumbprint may appear anywhere
            // in the protected value, in either case, and still count as bound.
            return key.IndexOf(thumbprint, StringComparison.OrdinalIgnoreCase) < 0;
        }

        /// <summary>
        /// The stored document, serialized in the nested shape.
        /// </summary>
        public string ToJson()
        {
            // Flags is marked JsonIgnore, so it appears only nested inside Config. Extra members
            // are written back into Config through JsonExtensionData.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Reads a document that already carries the envelope with <see cref="StrictSerializer"/>: <c>Config</c> and
        /// <c>Flags</c> are materialised when missing, and a field of the wrong type is reported as <see cref="ArgumentException"/>.
        /// </summary>
        private static AiSettings ConvertNewShape(JObject root)
        {
            try
            {
                // ToObject can return null, for example for an empty token, which the check below
                // turns into the same ArgumentException used for shape errors.
                AiSettings settings = root.ToObject<AiSettings>(StrictSerializer);
                if (settings == null)
                {
                    throw new ArgumentException("The AI parameter could not be read.", "json");
                }

                // A "Config": null or "Flags": null in the document would otherwise leave null
                // sections for callers.
                if (settings.Config == null)
                {
                    settings.Config = new AiConfig();
                }

                if (settings.Config.Flags == null)
                {
                    settings.Config.Flags = new AiFlags();
                }

                return settings;
            }
            catch (JsonException exception)
            {
                // This rethrow as ArgumentException is what lets Parse fall back to defaults
                // instead of failing.
                throw new ArgumentException("The AI parameter has a field of the wrong type: " + exception.Message, "json");
            }
        }

        /// <summary>
        /// Upgrades the legacy flat boolean document to
        /// the nested shape: moves
        /// the three flags into <c>Flags</c> (missing → false, so a partial document still
        /// deserialises), keeps every other property inside <c>Config</c>, and hands
        /// off to <see cref="ConvertNewShape"/>. Unmapped members end up in Config.Extra.
        /// </summary>
        private static AiSettings ConvertLegacyShape(JObject root)
        {
            JObject flags = new JObject();
            // Each flag is read separately, so one object-valued flag throws before any envelope
            // is built.
            flags[FlagKeys[0]] = ReadBool(root, FlagKeys[0]);
            flags[FlagKeys[1]] = ReadBool(root, FlagKeys[1]);
            flags[FlagKeys[2]] = ReadBool(root, FlagKeys[2]);

            JObject config = new JObject();
            config["Flags"] = flags;
            // Any root "Flags" member is discarded here, so the flags always come from the three
            // flat keys.
            foreach (JProperty member in root.Properties())
            {
                // Array.IndexOf is case-sensitive, so a key like "enablemcpchat" is not treated as
                // a flag and is copied into Config, where it lands in Extra.
                if (Array.IndexOf(FlagKeys, member.Name) < 0 && member.Name != "Flags")
                {
                    config[member.Name] = member.Value;
                }
            }

            JObject envelope = new JObject();
            envelope["Config"] = config;
            return ConvertNewShape(envelope);
        }

        /// <summary>
        /// Reads a legacy flag: a JSON boolean or a parsable "true"/"false" string gives its value;
        /// a missing, null or other scalar value gives false; an object or array
        /// throws <see cref="ArgumentException"/> naming the member.
        /// </summary>
        private static bool ReadBool(JObject root, string name)
        {
            JToken value = root[name];
            if (value == null || value.Type == JTokenType.Null)
            {
                return false;
            }

            JValue scalar = value as JValue;
            if (scalar != null)
            {
                if (scalar.Type == JTokenType.Boolean)
                {
                    return scalar.Value<bool>();
                }

                bool converted;
                // bool.TryParse ignores case, so "TRUE" reads as true, while numbers such as 1 and
                // other strings read as false.
                if (scalar.Type == JTokenType.String && bool.TryParse(scalar.Value<string>(), out converted))
                {
                    return converted;
                }

                return false;
            }

            // Only objects and arrays reach this line, because every JValue returns above.
            throw new ArgumentException(name + " must be a boolean.", "json");
        }

        /// <summary>
        /// Trims optional text fields; <c>null</c>, empty and whitespace all mean "not configured"
        /// and are stored absent rather than as empty strings.
        /// </summary>
        private static string Blank(string value)
        {
            if (value == null)
            {
                return null;
            }

            string trimmed = value.Trim();
            return trimmed.Length == 0 ? null : trimmed;
        }
    }

    /// <summary>
    /// The AI configuration held in the <c>Config</c> section of <see cref="AiSettings"/>.
    /// </summary>
    public sealed class AiConfig
    {
        /// <summary>
        /// The built-in system prompt used when none is configured.
        /// </summary>
        public const string DefaultSystemPrompt = "You are a specialized AI assistant for the Gallerel integration monitoring platform.\nYou help users understand their integrations, monitor views, sources, and system health.\nUse the available tools to query Gallerel data when answering questions.\nIf a question is not related to Gallerel or the available tools, politely explain that\nyou can only help with Gallerel-related tasks.\nAlways provide concise, helpful responses.";

        /// <summary>
        /// The feature flags.
        /// </summary>
        public AiFlags Flags { get; set; } = new AiFlags();

        /// <summary>
        /// The provider id, one of <see cref="AiProviders.All"/>.
        /// </summary>
        public string Provider { get; set; } = AiProviders.Ollama;

        /// <summary>
        /// The model name.
        /// </summary>
        public string Model { get; set; } = "llama3.2";

        /// <summary>
        /// The provider endpoint.
        /// </summary>
        public string Endpoint { get; set; } = "http://localhost:11434";

        /// <summary>
        /// The deployment name (Azure OpenAI only).
        /// </summary>
        public string DeploymentName { get; set; }

        /// <summary>
        /// The API key, encrypted at rest.
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// The reasoning effort, one of <see cref="AiReasoningEfforts.All"/> or empty.
        /// </summary>
        public string ReasoningEffort { get; set; }

        /// <summary>
        /// The MCP server scope.
        /// </summary>
        public string McpServerScope { get; set; }

        /// <summary>
        /// The system prompt.
        /// </summary>
        public string SystemPrompt { get; set; } = DefaultSystemPrompt;

        /// <summary>
        /// Unmapped members of the stored document.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Extra { get; set; }
    }

    /// <summary>
    /// AI feature flags.
    /// </summary>
    public sealed class AiFlags
    {
        public bool EnableMcpChat { get; set; }

        public bool EnableDiagramAiAssistance { get; set; }

        public bool EnableAiForBizTalk { get; set; }
    }

    /// <summary>
    /// The provider ids that <see cref="AiSettings.NormalizeForSaveAsync"/> accepts.
    /// </summary>
    public static class AiProviders
    {
        public const string Ollama = "Ollama";

        public const string OpenAI = "OpenAI";

        public const string AzureOpenAI = "AzureOpenAI";

        public const string OpenAICompatible = "OpenAICompatible";

        /// <summary>
        /// Every provider id <see cref="AiSettings.NormalizeForSaveAsync"/> accepts.
        /// </summary>
        public static readonly IReadOnlyList<string> All = new string[] { Ollama, OpenAI, AzureOpenAI, OpenAICompatible };
    }

    /// <summary>
    /// The reasoning-effort tiers, and therefore the only non-empty values
    /// <see cref="AiSettings.NormalizeForSaveAsync"/> accepts.
    /// </summary>
    public static class AiReasoningEfforts
    {
        public const string None = "None";

        public const string Low = "Low";

        public const string Medium = "Medium";

        public const string High = "High";

        public const string ExtraHigh = "ExtraHigh";

        /// <summary>
        /// Every tier, ordered lowest to highest.
        /// </summary>
        public static readonly IReadOnlyList<string> All = new string[] { None, Low, Medium, High, ExtraHigh };
    }
}
