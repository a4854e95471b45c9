namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Structural validation for client-owned agent configuration documents stored through the Agent Configuration Document API. Depth and top-level-object checks use a
    /// JsonDocument built from the body. Flattened-key uniqueness over the configuration-path domain is then checked by walking the parsed tree.
    /// </summary>
    internal static class AgentConfigurationDocumentValidator
    {
        /// <summary>
        /// Maximum nesting depth allowed in an agent configuration document.
        /// </summary>
        public const int MaxDepth = 32;

        public const string InvalidJson = "invalid_json";
        public const string DepthExceeded = "depth_exceeded";
        public const string RootNotObject = "root_not_object";
        public const string DuplicateKey = "duplicate_key";

        /// <summary>
        /// Parses and validates the supplied JSON text against the agent configuration document contract. Returns false with a stable client-facing code and a message describing the failure when the document is malformed, exceeds the nesting cap, does not have an object at the top level, or contains duplicate keys.
        /// </summary>
        public static bool TryValidate(string json, [System.Diagnostics.CodeAnalysis.NotNullWhen(false)] out string code, [System.Diagnostics.CodeAnalysis.NotNullWhen(false)] out string message)
        {
            var options = new System.Text.Json.JsonDocumentOptions
            {
                MaxDepth = MaxDepth,
                CommentHandling = System.Text.Json.JsonCommentHandling.Skip,
                AllowTrailingCommas = true
            };

            System.Text.Json.JsonDocument document;

            try
            {
                document = System.Text.Json.JsonDocument.Parse(json, options);
            }
            catch (System.Text.Json.JsonException parseException)
            {
                // Parse once more without a practical depth cap to tell a depth failure apart from a syntax error.
                var unboundedOptions = new System.Text.Json.JsonDocumentOptions
                {
                    MaxDepth = int.MaxValue,
                    CommentHandling = System.Text.Json.JsonCommentHandling.Skip,
                    AllowTrailingCommas = true
                };

                var depthIndependent = false;

                try
                {
                    using var _ = System.Text.Json.JsonDocument.Parse(json, unboundedOptions);
                    depthIndependent = true;
                }
                catch (System.Text.Json.JsonException)
                {
                    depthIndependent = false;
                }

                if (depthIndependent)
                {
                    code = DepthExceeded;
                    message = $"The configuration document nests deeper than the maximum depth of {MaxDepth}.";
                }
                else
                {
                    code = InvalidJson;
                    message = "The configuration document is not valid JSON: " + parseException.Message;
                }

                return false;
            }

            using (document)
            {
                if (document.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object)
                {
                    code = RootNotObject;
                    message = $"The configuration document root must be a JSON object, but was {document.RootElement.ValueKind}.";
                    return false;
                }

                // Flattened configuration keys, as Microsoft.Extensions.Configuration builds them, must be unique when compared case-insensitively.
                var flattenedKeys = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
                return TryScanForDuplicateKeys(document.RootElement, path: "$", configPath: null, flattenedKeys, out code, out message);
            }
        }

        private static bool TryScanForDuplicateKeys(System.Text.Json.JsonElement element, string path, string configPath, System.Collections.Generic.HashSet<string> flattenedKeys, [System.Diagnostics.CodeAnalysis.NotNullWhen(false)] out string code, [System.Diagnostics.CodeAnalysis.NotNullWhen(false)] out string message)
        {
            code = null;
            message = null;

            switch (element.ValueKind)
            {
                case System.Text.Json.JsonValueKind.Object:
                    {
                        var siblingNames = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
                        var isEmpty = true;

                        foreach (var property in element.EnumerateObject())
                        {
                            isEmpty = false;

                            if (!siblingNames.Add(property.Name))
                            {
                                code = DuplicateKey;
                                message = $"Sibling property names must be unique (case-insensitive): '{property.Name}' duplicates an earlier sibling at {path}.";
                                return false;
                            }

                            var childConfigPath = configPath is null ? property.Name : configPath + ":" + property.Name;

                            if (!TryScanForDuplicateKeys(property.Value, path + "." + property.Name, childConfigPath, flattenedKeys, out code, out message))
                            {
                                return false;
                            }
                        }

                        // An empty nested object contributes its own key; the top-level object has no key, so configPath == null is skipped.
                        if (isEmpty && configPath is not null && !flattenedKeys.Add(configPath))
                        {
                            code = DuplicateKey;
                            message = $"Flattened configuration keys must be unique (case-insensitive): the empty object at {path} produces the key '{configPath}', which another element already produced.";
                            return false;
                        }

                        break;
                    }
                case System.Text.Json.JsonValueKind.Array:
                    {
                        var index = 0;
                        foreach (var child in element.EnumerateArray())
                        {
                            var childConfigPath = configPath is null ? index.ToString() : $"{configPath}:{index}";

                            if (!TryScanForDuplicateKeys(child, path + $"[{index}]", childConfigPath, flattenedKeys, out code, out message))
                            {
                                return false;
                            }

                            index++;
                        }

                        // An empty nested array contributes its own key.
                        if (index == 0 && configPath is not null && !flattenedKeys.Add(configPath))
                        {
                            code = DuplicateKey;
                            message = $"Flattened configuration keys must be unique (case-insensitive): the empty array at {path} produces the key '{configPath}', which another element already produced.";
                            return false;
                        }

                        break;
                    }
                default:
                    {
                        // Primitive value, registered at the element's configuration path key.
                        if (!flattenedKeys.Add(configPath))
                        {
                            code = DuplicateKey;
                            message = $"Flattened configuration keys must be unique (case-insensitive): the value at {path} produces the key '{configPath}', which another element already produced.";
                            return false;
                        }
                        break;
                    }
            }

            return true;
        }
    }
}
