/*
 * Decides which architectural scope kinds (System, Service, Domain) each C4 diagram type may
 * carry, and whether a diagram's scope is acceptable. AllowedScopeEntityTypes is the single
 * source: RequiresScope, validation, labels and error text all derive from its lists.
 * GetPromotionError builds on IsSatisfied and AllowedScopeLabel, and ForClient packs the per-type
 * results into records for consumers. All state is static and read-only, so calls need no order.
 */
namespace Gallerel.Libraries.Model.Config.Types
{
    using global::System;
    using global::System.Collections.Generic;

    /// <summary>
    /// Default-library rules for carrying C4 architectural scope.
    /// </summary>
    public static class C4ArchitecturalScopeRules
    {
        /// <summary>
        /// Scope kinds are plain int codes; ScopeEntityTypeName maps each back to its name.
        /// </summary>
        public const int System = 1;
        public const int Service = 2;
        public const int Domain = 3;

        /// <summary>
        /// Shared instances returned to every caller as read-only lists, so a lookup allocates
        /// nothing.
        /// </summary>
        private static readonly int[] _none = [];
        private static readonly int[] _systemOrService = [System, Service];
        private static readonly int[] _systemOrDomain = [System, Domain];

        /// <summary>
        /// Container, Component and Class take System or Domain; SystemLandscape and Deployment
        /// take System or Service; any other type gets the empty list and so carries no scope.
        /// </summary>
        public static IReadOnlyList<int> AllowedScopeEntityTypes(C4DiagramType diagramType) =>
            diagramType switch
            {
                C4DiagramType.Container or C4DiagramType.Component or C4DiagramType.Class => _systemOrDomain,
                C4DiagramType.SystemLandscape or C4DiagramType.Deployment => _systemOrService,
                _ => _none,
            };

        public static bool RequiresScope(C4DiagramType diagramType) =>
            AllowedScopeEntityTypes(diagramType).Count > 0;

        /// <summary>Whether an external import document MUST carry scope when it creates or replaces a diagram (within C4 autonomy).</summary>
        public static bool IsScopeRequiredOnImport(C4DiagramType diagramType)
        {
            // Narrower than RequiresScope: SystemLandscape and Deployment have allowed scopes but
            // an import need not set one.
            return diagramType is C4DiagramType.Container or C4DiagramType.Component or C4DiagramType.Class;
        }

        public static bool IsAllowedScopeEntityType(C4DiagramType diagramType, int? scopeEntityType)
        {
            return scopeEntityType.HasValue && Contains(AllowedScopeEntityTypes(diagramType), scopeEntityType.Value);
        }

        public static bool IsValidScope(C4DiagramType diagramType, int? scopeEntityType, int? scopeEntityId)
        {
            // Unlike IsSatisfied, an absent scope type passes here even for types that require
            // scope; the id is then not checked.
            if (!scopeEntityType.HasValue)
            {
                return true;
            }

            return IsAllowedScopeEntityType(diagramType, scopeEntityType) && scopeEntityId.HasValue;
        }

        /// <summary>
        /// True when scope should be treated as acceptable for loading a diagram.
        /// Types without scope semantics are satisfied only when no scope is set.
        /// </summary>
        public static bool IsSatisfied(C4DiagramType diagramType, int? scopeEntityType, int? scopeEntityId)
        {
            if (!RequiresScope(diagramType))
            {
                // The id is not checked here, so a stray id without a type still passes.
                return !scopeEntityType.HasValue;
            }

            return IsAllowedScopeEntityType(diagramType, scopeEntityType) && scopeEntityId.HasValue;
        }

        public static string ScopeEntityTypeName(int? scopeEntityType)
        {
            // The case labels are the int constants; any other code, or null, yields null.
            return scopeEntityType switch
            {
                System => nameof(System),
                Service => nameof(Service),
                Domain => nameof(Domain),
                _ => null,
            };
        }

        public static string AllowedScopeLabel(C4DiagramType diagramType)
        {
            var names = AllowedScopeEntityTypes(diagramType);
            var labels = new List<string>(names.Count);
            foreach (var value in names)
            {
                labels.Add(ScopeEntityTypeName(value));
            }

            // For Container this gives "System or Domain"; for a type with no allowed scopes it
            // gives an empty string.
            return string.Join(" or ", labels);
        }

        public static string GetPromotionError(C4DiagramType diagramType, int? scopeEntityType, int? scopeEntityId)
        {
            if (IsSatisfied(diagramType, scopeEntityType, scopeEntityId))
            {
                return null;
            }

            // Null values print as empty, e.g. "Current: ScopeEntityType=, ScopeEntityId=."
            var current = $"Current: ScopeEntityType={scopeEntityType}, ScopeEntityId={scopeEntityId}.";
            if (!RequiresScope(diagramType))
            {
                return $"{diagramType} diagrams have no Architectural Scope. {current}";
            }

            // Container with type 2 and id 5 fails the allowed-type check and gives "Container
            // diagrams need an Architectural Scope that is a System or Domain. Current:
            // ScopeEntityType=2, ScopeEntityId=5."
            return $"{diagramType} diagrams need an Architectural Scope that is a {AllowedScopeLabel(diagramType)}. {current}";
        }

        /// <summary>Client contract per diagram type; avoids hard-coded scope string maps in consumers.</summary>
        public static IReadOnlyDictionary<int, C4ArchitecturalScopeRule> ForClient()
        {
            var result = new Dictionary<int, C4ArchitecturalScopeRule>();
            foreach (C4DiagramType diagramType in (C4DiagramType[])Enum.GetValues(typeof(C4DiagramType)))
            {
                // Keyed by the enum's int value; each call builds a fresh dictionary.
                result[(int)diagramType] = new C4ArchitecturalScopeRule(
                    AllowedScopeEntityTypes(diagramType),
                    IsScopeRequiredOnImport(diagramType),
                    AllowedScopeLabel(diagramType));
            }

            return result;
        }

        private static bool Contains(IReadOnlyList<int> values, int value)
        {
            // A linear scan is enough because the lists hold at most two codes.
            foreach (var candidate in values)
            {
                if (candidate == value)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public sealed record C4ArchitecturalScopeRule(
        IReadOnlyList<int> Allowed,
        bool RequiredOnImport,
        string Label);
}
