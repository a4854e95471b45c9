/*
 * Static rule tables, filled once when the class initializes, map each element kind and boundary
 * type to the diagram types it may appear on and the entity types it may be bound to there. Scope
 * and subject rules live in switch expressions instead. Each Get…Error method first runs the
 * matching Is… check and returns null when it passes; otherwise it builds a sentence from the same
 * queries, so a message always agrees with the check. ForClient and ScopeRulesForClient walk every
 * diagram type and flatten those same queries into int-keyed dictionaries. An Unknown boundary
 * type is normalized to Container Boundary before every boundary lookup.
 */
namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// The C4Model rules (Compliance, architecture rules): which
/// Elements belong on which <see cref="C4DiagramType"/>, which entity an
/// Element kind may be bound to there, and which entity a
/// <see cref="C4BoundaryType">Boundary</see> may be bound to.
/// </summary>
/// <remarks>
/// One source of truth: the server validates diagram Elements and
/// Transitions against it, and the client renders the same decisions from
/// the metadata served to it (see <see cref="ForClient"/>). The C4Model
/// allows anything; these rules add the scoping: which systems a diagram
/// may show and which one is its subject.
/// </remarks>
public static class C4ModelRules
{
    #region Scope entity types

    /// <summary>
    /// The Architectural Scope entity type for a System.
    /// </summary>
    public const int ScopeSystem = 1;

    /// <summary>
    /// The legacy Architectural Scope entity type for a Service.
    /// </summary>
    public const int LegacyScopeService = 2;

    /// <summary>
    /// The legacy Architectural Scope entity type for a Domain.
    /// </summary>
    public const int LegacyScopeDomain = 3;

    #endregion

    #region Diagram types

    /// <summary>
    /// Diagram types, from broadest to most detailed scope.
    /// </summary>
    private static readonly C4DiagramType[] _allDiagramTypes =
    [
        C4DiagramType.SystemLandscape,
        C4DiagramType.Context,
        C4DiagramType.Container,
        C4DiagramType.Component,
        C4DiagramType.Dynamic,
        C4DiagramType.Deployment
    ];

    /// <summary>
    /// The diagram types from System Landscape to Component, plus Dynamic,
    /// which share the architecture element kinds and the generic boundary.
    /// </summary>
    private static readonly C4DiagramType[] _landscapeToComponentAndDynamic =
    [
        C4DiagramType.SystemLandscape,
        C4DiagramType.Context,
        C4DiagramType.Container,
        C4DiagramType.Component,
        C4DiagramType.Dynamic
    ];

    #endregion

    #region Entity bindings

    /// <summary>
    /// Shared binding lists used by the rule tables and returned as they are by the lookup methods;
    /// an empty list means the element may only be unbound. These must stay declared above the rule
    /// tables, because static initializers run in textual order and BuildNodeRules reads them.
    /// </summary>
    private static readonly C4NodeEntityType[] _unbound = [];
    private static readonly C4NodeEntityType[] _system = [C4NodeEntityType.System];
    private static readonly C4NodeEntityType[] _serviceOrContract = [C4NodeEntityType.Service, C4NodeEntityType.Contract];
    private static readonly C4NodeEntityType[] _endPoint = [C4NodeEntityType.EndPoint];

    /// <summary>
    /// Scope lists returned by AllowedScopeEntityTypes: empty for the System Landscape, which has
    /// no scope, and only ScopeSystem for every other diagram type.
    /// </summary>
    private static readonly int[] _noScope = [];
    private static readonly int[] _systemScope = [ScopeSystem];

    #endregion

    #region Architectural Scope (the C4 entity the model views)

    /// <summary>
    /// The Architectural Scope entity types a Diagram may bind per diagram
    /// type: the Landscape has no scope; every other diagram's scope is a
    /// System (legacy records may carry <see cref="LegacyScopeDomain"/>
    /// or <see cref="LegacyScopeService"/> - those migrate before an
    /// Active transition).
    /// </summary>
    public static IReadOnlyList<int> AllowedScopeEntityTypes(C4DiagramType diagramType) =>
        diagramType switch
        {
            C4DiagramType.SystemLandscape => _noScope,
            _ => _systemScope
        };

    /// <summary>
    /// True when a diagram of this type must carry an Architectural Scope
    /// before it can be Active (Context, Container and Component diagrams).
    /// </summary>
    public static bool RequiresScope(C4DiagramType diagramType) =>
        diagramType is C4DiagramType.Context or C4DiagramType.Container or C4DiagramType.Component;

    /// <summary>
    /// True when <paramref name="scopeEntityType"/> and
    /// <paramref name="scopeEntityId"/> form a valid Architectural Scope
    /// for a diagram of this type: both null (unbound) or both set with an
    /// allowed type.
    /// </summary>
    public static bool IsValidScope(
        C4DiagramType diagramType,
        int? scopeEntityType,
        int? scopeEntityId) =>
        scopeEntityType.HasValue
            ? AllowedScopeEntityTypes(diagramType).Contains(scopeEntityType.Value) && scopeEntityId.HasValue
            : !scopeEntityId.HasValue;

    /// <summary>
    /// A developer-friendly explanation when the scope isn't valid, or
    /// when the diagram cannot be Active without a valid scope; null
    /// otherwise.
    /// </summary>
    public static string? GetScopeError(C4DiagramType diagramType, int? scopeEntityType, int? scopeEntityId, bool forActive = false)
    {
        // Built before the checks so that both error sentences end with the values as given; a
        // null value interpolates as empty text, e.g. "ScopeEntityType=, ScopeEntityId=5.".
        var current = $"Current: ScopeEntityType={scopeEntityType}, ScopeEntityId={scopeEntityId}.";

        // Shape check: a type without an id, an id without a type, or a type outside the allowed
        // list all fail. For example, a Context diagram with type 1 and no id fails, and so does a
        // Dynamic diagram with the legacy type 3.
        if (!IsValidScope(diagramType, scopeEntityType, scopeEntityId))
        {
            // Only Context, Container and Component diagrams require a scope, so the other scoped
            // types (Dynamic, Deployment) get the " or none" wording, e.g. "The Architectural
            // Scope of a Dynamic diagram is a System or none.".
            return diagramType == C4DiagramType.SystemLandscape
                ? $"{DiagramTypeName(diagramType)} diagrams have no Architectural Scope. {current}"
                : $"The Architectural Scope of a {DiagramTypeName(diagramType)} diagram is a System{(RequiresScope(diagramType) ? string.Empty : " or none")}. {current}";
        }

        // The shape is already valid at this point, so a null type here also means a null id. For
        // example, a Context diagram with no scope passes while it is being edited, and fails only
        // when forActive is true.
        return forActive && RequiresScope(diagramType) && scopeEntityType is null
            ? $"A {DiagramTypeName(diagramType)} diagram needs an Architectural Scope that is a System before it can be Active. {current}"
            : null;
    }

    /// <summary>
    /// The display label for the diagram's Architectural Scope field, or an
    /// empty string when the diagram type has no scope (the System
    /// Landscape).
    /// </summary>
    public static string ScopeLabel(C4DiagramType diagramType) =>
        AllowedScopeEntityTypes(diagramType).Count switch
        {
            0 => string.Empty,
            _ => "System"
        };

    /// <summary>
    /// The display name of an Architectural Scope entity type (null for no
    /// scope); legacy Domain/Service records aren't offered for new
    /// diagrams but stay readable here.
    /// </summary>
    public static string? ScopeEntityTypeName(int? scopeEntityType) =>
        scopeEntityType switch
        {
            ScopeSystem => "System",
            LegacyScopeService => "Service",
            LegacyScopeDomain => "Domain",
            _ => null
        };

    #endregion

    #region Diagram subjects (Component diagrams)

    /// <summary>
    /// The entity types a diagram's subject (Component diagrams) may bind:
    /// Service or Contract; no other diagram type has a subject.
    /// </summary>
    public static IReadOnlyList<C4NodeEntityType> AllowedSubjectEntityTypes(C4DiagramType diagramType) =>
        diagramType switch
        {
            C4DiagramType.Component => _serviceOrContract,
            _ => _unbound
        };

    /// <summary>
    /// True when the subject is empty (no subject, allowed) or a Service or
    /// Contract bound on a Component diagram.
    /// </summary>
    public static bool IsValidSubject(C4DiagramType diagramType, C4NodeEntityType? subjectEntityType, int? subjectEntityId) =>
        IsNoEntityType(subjectEntityType)
            ? !subjectEntityId.HasValue
            : AllowedSubjectEntityTypes(diagramType).Contains(subjectEntityType!.Value)
              && subjectEntityId.HasValue;

    /// <summary>
    /// A developer-friendly explanation when the subject isn't valid; null
    /// otherwise.
    /// </summary>
    public static string? GetSubjectError(C4DiagramType diagramType, C4NodeEntityType? subjectEntityType, int? subjectEntityId)
    {
        // A subject that is null or NoEntityType with no id is valid on every diagram type;
        // otherwise only a Service or Contract with an id on a Component diagram passes.
        if (IsValidSubject(diagramType, subjectEntityType, subjectEntityId))
        {
            return null;
        }

        // Built only after the check fails, so a valid subject costs no string work.
        var current = $"Current: SubjectEntityType={subjectEntityType}, SubjectEntityId={subjectEntityId}.";

        // A non-Component diagram fails only when it carries a subject at all, e.g. a Service
        // subject on a Container diagram, so that message explains that the scope plays the
        // subject's role there.
        return diagramType == C4DiagramType.Component
            ? $"The subject of a Component diagram is a Service or a Contract, or none. {current}"
            : $"Only Component diagrams have a subject; on {DiagramTypeName(diagramType)} diagrams the Architectural Scope is the subject. {current}";
    }

    #endregion

    #region Element kinds

    /// <summary>
    /// The diagram types an Element of this kind may appear on. A kind
    /// without a rule yields nothing.
    /// </summary>
    public static IReadOnlyList<C4DiagramType> DiagramTypesForElementKind(C4ElementKind kind) =>
        _nodeRules.TryGetValue(kind, out var rule)
            ? rule.DiagramTypes
            : [];

    /// <summary>
    /// True when Elements of this kind may appear on the diagram type.
    /// </summary>
    public static bool IsElementKindAllowed(C4DiagramType diagramType, C4ElementKind kind) =>
        DiagramTypesForElementKind(kind).Contains(diagramType);

    /// <summary>
    /// The entity types an Element of this kind may be bound to, on any
    /// diagram type it may appear on (empty = unbound only).
    /// </summary>
    public static IReadOnlyList<C4NodeEntityType> AllowedNodeBindings(C4ElementKind kind) =>
        _nodeRules.TryGetValue(kind, out var rule)
            ? rule.AllBindings
            : _unbound;

    /// <summary>
    /// The entity types an Element of this kind may be bound to on a
    /// particular diagram type: a Component is bound to an End Point on a
    /// Component diagram and unbound on a Dynamic diagram (empty = unbound only).
    /// </summary>
    public static IReadOnlyList<C4NodeEntityType> AllowedNodeBindings(C4DiagramType diagramType, C4ElementKind kind) =>
        _nodeRules.TryGetValue(kind, out var rule) && rule.DiagramTypes.Contains(diagramType)
            ? rule.BindingsOn(diagramType)
            : _unbound;

    /// <summary>
    /// True when an Element of this kind may carry the binding (rules and
    /// unbound = <see cref="C4NodeEntityType.NoEntityType">NoEntityType</see>)
    /// on the diagram type.
    /// </summary>
    public static bool IsNodeBindingAllowed(C4DiagramType diagramType, C4ElementKind kind, C4NodeEntityType binding) =>
        IsElementKindAllowed(diagramType, kind)
        && (IsNoEntityType(binding) || AllowedNodeBindings(diagramType, kind).Contains(binding));

    /// <summary>
    /// A developer-friendly explanation when the Element kind, or its
    /// binding (rules, on this diagram type), isn't allowed; null otherwise.
    /// </summary>
    public static string? GetNodeError(C4DiagramType diagramType, C4ElementKind kind, C4NodeEntityType binding, string? nodeName)
    {
        // A null or whitespace name falls back to a generic phrase, e.g. "A Component node"
        // instead of "The Component node 'Api'".
        var subject = string.IsNullOrWhiteSpace(nodeName) ? $"A {kind} node" : $"The {kind} node '{nodeName}'";

        // The kind check comes first. For example, a Component on a Context diagram gets
        // "Component nodes belong on Component, Dynamic diagrams.".
        if (!IsElementKindAllowed(diagramType, kind))
        {
            return $"{subject} can't be on a {DiagramTypeName(diagramType)} diagram. {kind} nodes belong on {JoinDiagramTypes(DiagramTypesForElementKind(kind))} diagrams.";
        }

        // An unbound element (null or NoEntityType) always passes once its kind is allowed.
        // Reaching the lines below therefore means a real entity type was given that is not in
        // this diagram type's list.
        if (IsNodeBindingAllowed(diagramType, kind, binding))
        {
            return null;
        }

        // These are the bindings for this diagram type only, so a per-diagram override such as End
        // Point for Components on Component diagrams is taken into account.
        var allowed = AllowedNodeBindings(diagramType, kind);
        // The entity type's display name with its article, e.g. EndPoint becomes "an End Point".
        var bound = WithArticle(EntityTypeName(binding));

        if (allowed.Count > 0)
        {
            // The kind has bindings here, but not this one. For example, a Container bound to a
            // System gives "a Container node is bound to a Service or a Contract, or unbound.".
            return $"{subject} can't be bound to {bound}; a {kind} node is bound to {JoinEntityTypes(allowed)}, or unbound.";
        }

        // The kind is unbound on this diagram type, so the message lists the diagram types where
        // it does have bindings. For example, a Component bound to an End Point on a Dynamic
        // diagram gives a diagramCase of only Component.
        var diagramCase = DiagramTypesForElementKind(kind).Where(type => AllowedNodeBindings(type, kind).Count > 0).ToArray();

        // The second form covers kinds that are never bound anywhere, such as InfrastructureNode,
        // whose rule has no bindings on any diagram type.
        return diagramCase.Length > 0
            ? $"{subject} can't be bound to {bound} on a {DiagramTypeName(diagramType)} diagram; {kind} nodes are bound to {JoinEntityTypes(AllowedNodeBindings(kind))} only on {JoinDiagramTypes(diagramCase)} diagrams, else unbound."
            : $"{subject} can't be bound to {bound}; {kind} nodes are unbound.";
    }

    #endregion

    #region Boundary types

    /// <summary>
    /// The boundary type used for "none": an Unknown boundary type is a
    /// Container Boundary.
    /// </summary>
    public static C4BoundaryType Normalize(C4BoundaryType boundaryType) =>
        boundaryType == C4BoundaryType.Unknown ? C4BoundaryType.ContainerBoundary : boundaryType;

    /// <summary>
    /// The diagram types a Boundary of this type may appear on.
    /// </summary>
    public static IReadOnlyList<C4DiagramType> DiagramTypesForBoundaryType(C4BoundaryType boundaryType) =>
        _boundaryRules.TryGetValue(Normalize(boundaryType), out var rule)
            ? rule.DiagramTypes
            : [];

    /// <summary>
    /// True when a Boundary of this type may appear on the diagram type.
    /// </summary>
    public static bool IsBoundaryTypeAllowed(C4DiagramType diagramType, C4BoundaryType boundaryType) =>
        DiagramTypesForBoundaryType(boundaryType).Contains(diagramType);

    /// <summary>
    /// True when a Boundary of this type may be bound to a Domain (the
    /// Enterprise and the generic Boundary).
    /// </summary>
    public static bool AllowsDomainBinding(C4BoundaryType boundaryType) =>
        _boundaryRules.TryGetValue(Normalize(boundaryType), out var rule)
        && rule.AllowsDomain;

    /// <summary>
    /// The explicit Boundary types a Domain may carry as its Default Boundary
    /// Type (the domain-bindable Boundary Kinds but "not set"): Enterprise and
    /// the generic Boundary.
    /// </summary>
    public static IReadOnlyList<C4BoundaryType> DomainDefaultBoundaryTypes =>
        ((C4BoundaryType[])Enum.GetValues(typeof(C4BoundaryType)))
            .Where(type => type != C4BoundaryType.Unknown && AllowsDomainBinding(type))
            .ToArray();

    /// <summary>
    /// A developer-friendly explanation when the Domain's
    /// <see cref="C4Domain.DefaultBoundaryType"/> isn't a Domain-bindable
    /// boundary type (Enterprise and the generic Boundary); null when it
    /// is, or when the Domain has no default.
    /// </summary>
    public static string? GetDomainDefaultBoundaryTypeError(int? defaultBoundaryType)
    {
        // The int is cast to the enum without a range check, so any value not in the list,
        // including Unknown and undefined numbers, fails Contains and gets the message.
        if (defaultBoundaryType.HasValue
            && !DomainDefaultBoundaryTypes.Contains((C4BoundaryType)defaultBoundaryType.Value))
        {
            // The allowed types are listed in the order Enum.GetValues returns them, and only
            // EnterpriseBoundary gets a spaced display name here; the others use the enum name.
            return $"A Domain's Default Boundary Type must be {string.Join(" or ",
                DomainDefaultBoundaryTypes.Select(type => type == C4BoundaryType.EnterpriseBoundary ? "Enterprise Boundary" : type.ToString()))}: only those boundaries can be bound to a Domain.";
        }

        // A Domain without a default is valid, as is any listed type.
        return null;
    }

    /// <summary>
    /// The Domain's <see cref="C4Domain.DefaultBoundaryType"/> when it's valid
    /// on the diagram type (Enterprise and the generic Boundary); null
    /// otherwise, including when the Domain has no default.
    /// </summary>
    public static C4BoundaryType? DomainDefaultBoundaryTypeOn(C4DiagramType diagramType, int? defaultBoundaryType) =>
        defaultBoundaryType is { } type
        && GetDomainDefaultBoundaryTypeError(type) is null
        && IsBoundaryTypeAllowed(diagramType, (C4BoundaryType)type)
            ? (C4BoundaryType)type
            : null;

    /// <summary>
    /// The entity types a Boundary of this type may be bound to (besides a
    /// Domain, which any Boundary type bound to a Domain may carry).
    /// </summary>
    public static IReadOnlyList<C4NodeEntityType> AllowedBoundaryBindings(C4BoundaryType boundaryType) =>
        _boundaryRules.TryGetValue(Normalize(boundaryType), out var rule)
            ? rule.Bindings
            : _unbound;

    /// <summary>
    /// True when the Boundary may be of the type (and bound to a Domain, if
    /// any) on the diagram type.
    /// </summary>
    public static bool IsBoundaryBindingAllowed(C4DiagramType diagramType, C4BoundaryType boundaryType, bool hasDomain, C4NodeEntityType? binding) =>
        IsBoundaryTypeAllowed(diagramType, boundaryType)
        && !(hasDomain && !IsNoEntityType(binding))
        && (!hasDomain || AllowsDomainBinding(boundaryType))
        && (IsNoEntityType(binding) || AllowedBoundaryBindings(boundaryType).Contains(binding!.Value));

    /// <summary>
    /// A developer-friendly explanation when the Boundary type (or its
    /// bindings, rules and this diagram type) isn't allowed; null otherwise.
    /// </summary>
    public static string? GetBoundaryError(C4DiagramType diagramType, C4BoundaryType boundaryType, bool hasDomain, C4NodeEntityType? binding, string? boundaryName)
    {
        // BoundaryTypeName normalizes first, so an Unknown boundary is named "Container_Boundary"
        // in every message.
        var type = BoundaryTypeName(boundaryType);
        // A null or whitespace name falls back to the generic "A …" phrase.
        var subject = string.IsNullOrWhiteSpace(boundaryName) ? $"A {type}" : $"The {type} '{boundaryName}'";

        // Diagram placement is checked before any binding, so a misplaced boundary reports only
        // that.
        if (!IsBoundaryTypeAllowed(diagramType, boundaryType))
        {
            // For example, a System_Boundary on a Context diagram is told that it belongs on
            // Container, Dynamic diagrams.
            return $"{subject} can't be on a {DiagramTypeName(diagramType)} diagram. {type} belongs on {JoinDiagramTypes(DiagramTypesForBoundaryType(boundaryType))} diagrams.";
        }

        // This fails in three cases: a Domain and an entity binding at once, a Domain on a type
        // that does not allow one, or an entity binding outside the type's list.
        if (IsBoundaryBindingAllowed(diagramType, boundaryType, hasDomain, binding))
        {
            // An unbound boundary with no Domain always passes once its type is allowed on the
            // diagram.
            return null;
        }

        // Lists every binding the type accepts, with Domain first. For example, this gives
        // ["Domain"] for Enterprise and the generic Boundary, and ["System"] for a System
        // Boundary.
        var allowed = new List<string>();

        // Only Enterprise and the generic Boundary have AllowsDomain set in the table.
        if (AllowsDomainBinding(boundaryType))
        {
            allowed.Add("Domain");
        }

        // Entity bindings use their display names, e.g. "End Point"; Container Boundary adds
        // "Service" and "Contract".
        allowed.AddRange(AllowedBoundaryBindings(boundaryType).Select(EntityTypeName));

        // Without a Domain, reaching this point means binding is a real entity type, because an
        // unbound boundary of an allowed type already returned null. With a Domain and no binding,
        // the failure is that the type does not allow Domain.
        var bound = hasDomain
            ? IsNoEntityType(binding) ? "a Domain" : $"both a Domain and a {binding}"
            : $"a {binding}";

        // For example, a System Boundary bound to both a Domain and a System gives "…; a
        // System_Boundary is bound to a System, or unbound." A Deployment Node bound to a Domain
        // gets the unbound-only form.
        return allowed.Count > 0
            ? $"{subject} can't be bound to {bound}; a {type} is bound to a {string.Join(" or a ", allowed)}, or unbound."
            : $"{subject} can't be bound to {bound}; a {type} is unbound.";
    }

    /// <summary>
    /// The boundary type that represents the diagram's subject (the System
    /// the scope shows); null on diagram types without one.
    /// </summary>
    public static C4BoundaryType? SubjectBoundaryType(C4DiagramType diagramType) =>
        diagramType switch
        {
            C4DiagramType.Container => C4BoundaryType.SystemBoundary,
            C4DiagramType.Component => C4BoundaryType.ContainerBoundary,
            _ => null
        };

    /// <summary>
    /// The binding the diagram's Architectural Scope and subject force on
    /// the subject boundary: a System on Container diagrams (the scope),
    /// the Service or Contract on Component diagrams (the subject); null
    /// when the diagram type has no subject boundary.
    /// </summary>
    public static C4EntityReference? SubjectBoundaryBinding(
        C4DiagramType diagramType,
        int? scopeEntityType,
        int? scopeEntityId,
        C4NodeEntityType? subjectEntityType,
        int? subjectEntityId) =>
        diagramType switch
        {
            C4DiagramType.Container when scopeEntityType == ScopeSystem && scopeEntityId.HasValue =>
                new C4EntityReference(C4NodeEntityType.System, scopeEntityId.Value),
            C4DiagramType.Component when subjectEntityType is C4NodeEntityType.Service or C4NodeEntityType.Contract && subjectEntityId.HasValue =>
                new C4EntityReference(subjectEntityType.Value, subjectEntityId.Value),
            _ => null
        };

    /// <summary>
    /// True when the boundary is the diagram's subject (its System on
    /// Container diagrams, its Service or Contract on Component diagrams)
    /// and its type is the one that represents it.
    /// </summary>
    public static bool IsDerivedSubjectBoundary(C4DiagramType diagramType, C4BoundaryType boundaryType, bool isSubjectBoundary) =>
        isSubjectBoundary
        && SubjectBoundaryType(diagramType) == Normalize(boundaryType);

    /// <summary>
    /// A developer-friendly explanation when the subject's boundary
    /// binding differs from the one the Architectural Scope and subject force on it (the Service
    /// or Contract for Component diagrams); null otherwise. A subject with no derived binding must
    /// stay unbound.
    /// </summary>
    public static string? GetSubjectBoundaryBindingError(
        C4DiagramType diagramType,
        int? scopeEntityType,
        int? scopeEntityId,
        C4NodeEntityType? subjectEntityType,
        int? subjectEntityId,
        C4NodeEntityType? requestedEntityType,
        int? requestedEntityId,
        string? boundaryName)
    {
        // This is the only binding the subject boundary may carry. For example, a Container
        // diagram with scope (1, 42) gives System 42, and a Component diagram with subject
        // Contract 7 gives Contract 7.
        var derived = SubjectBoundaryBinding(diagramType, scopeEntityType, scopeEntityId, subjectEntityType, subjectEntityId);

        // NoEntityType, or a type without an id, counts as no requested binding.
        var requested = requestedEntityType.HasValue && requestedEntityType.Value != C4NodeEntityType.NoEntityType && requestedEntityId.HasValue;

        // With no derived binding the boundary must stay unbound; with one, the type and id must
        // match exactly. So System 43 against a derived System 42 fails, and so does leaving the
        // boundary unbound when the binding is derived.
        var allowed = derived is null
            ? !requested
            : requested
              && derived.EntityType == requestedEntityType
              && derived.EntityId == requestedEntityId;

        // The user is never told which binding to pick, because the binding can only change
        // through the diagram's scope or subject.
        if (allowed)
        {
            return null;
        }

        // A null or whitespace name falls back to "The subject boundary".
        var subject = string.IsNullOrWhiteSpace(boundaryName) ? "The subject boundary" : $"The subject boundary '{boundaryName}'";

        // Every diagram type other than Component gets the scope wording, including types with no
        // subject boundary, where any requested binding fails.
        return diagramType == C4DiagramType.Component
            ? $"{subject} takes its binding from the diagram's subject (a Service or a Contract). Change the subject of the Component diagram instead."
            : $"{subject} takes its binding from the diagram's Architectural Scope (a System). Change the scope of the {DiagramTypeName(diagramType)} diagram instead.";
    }

    #endregion

    #region Client rules serialization

    /// <summary>
    /// Serializes everything the client's Rules service computes locally
    /// (the Architectural Scope per diagram type, the node and boundary rules), so
    /// the client never hard-codes the C4Model rules.
    /// </summary>
    public static IReadOnlyDictionary<int, C4DiagramTypeRules> ForClient()
    {
        // Keyed by the diagram type's int value, so the client needs no enum types from this
        // assembly.
        var result = new Dictionary<int, C4DiagramTypeRules>();

        // Every diagram type gets an entry, including the System Landscape and Deployment.
        foreach (var diagramType in _allDiagramTypes)
        {
            // Maps an element kind's int to its allowed binding ints on this diagram type. A kind
            // missing from the map is not allowed on this diagram type; an empty list means
            // unbound only.
            var nodeRules = new Dictionary<int, IReadOnlyList<int>>();

            // Sorting by kind makes the entries go in a stable order rather than the order the
            // rule table was filled in.
            foreach (var (kind, rule) in _nodeRules.OrderBy(entry => entry.Key))
            {
                // Uses the same placement check as IsElementKindAllowed.
                if (rule.DiagramTypes.Contains(diagramType))
                {
                    // BindingsOn applies per-diagram overrides. For example, Component maps to
                    // [EndPoint] on Component diagrams and to an empty list on Dynamic diagrams.
                    nodeRules[(int)kind] = rule.BindingsOn(diagramType).Select(binding => (int)binding).ToArray();
                }
            }

            // Keyed by the boundary types in the table, which never include Unknown; the client
            // gets no entry for Unknown.
            var boundaryRules = new Dictionary<int, C4BoundaryBindingRule>();

            // Sorted by boundary type for the same stable order as the node rules.
            foreach (var (type, rule) in _boundaryRules.OrderBy(entry => entry.Key))
            {
                if (rule.DiagramTypes.Contains(diagramType))
                {
                    // Carries both the Domain flag and the entity bindings, so the client can
                    // rebuild the IsBoundaryBindingAllowed decision.
                    boundaryRules[(int)type] = new C4BoundaryBindingRule(
                        rule.AllowsDomain,
                        rule.Bindings.Select(binding => (int)binding).ToArray());
                }
            }

            // Container Boundary on Component diagrams and System Boundary on Container diagrams;
            // null elsewhere.
            var subjectBoundaryType = SubjectBoundaryType(diagramType);
            // Only Component diagrams get Service and Contract here; every other diagram type gets
            // an empty array.
            var subjectBindings = AllowedSubjectEntityTypes(diagramType).Select(type => (int)type).ToArray();

            // The scope list is passed as it is, so the client gets the same shared scope arrays
            // the server checks against.
            result[(int)diagramType] = new C4DiagramTypeRules(
                AllowedScopeEntityTypes(diagramType),
                RequiresScope(diagramType),
                subjectBindings,
                subjectBoundaryType is { } boundaryTypeValue ? (int)boundaryTypeValue : null,
                nodeRules,
                boundaryRules);
        }

        // One entry per diagram type in _allDiagramTypes; a diagram type not listed there is not
        // sent to the client.
        return result;
    }

    /// <summary>
    /// Serializes the small subset of C4Model rules needed by the shared
    /// diagram editor layout logic, keeping that shared service usable without
    /// referencing this model assembly.
    /// </summary>
    public static IReadOnlyDictionary<int, C4ScopeClientRule> ScopeRulesForClient()
    {
        // Carries only scope data and the label, keyed by the diagram type's int, for callers that
        // do not take the full node and boundary rules.
        var result = new Dictionary<int, C4ScopeClientRule>();

        // The same set and order of diagram types as ForClient, so both payloads cover identical
        // keys.
        foreach (var diagramType in _allDiagramTypes)
        {
            // The label is empty exactly when the allowed scope list is empty, which only the
            // System Landscape has.
            result[(int)diagramType] = new C4ScopeClientRule(
                AllowedScopeEntityTypes(diagramType),
                RequiresScope(diagramType),
                ScopeLabel(diagramType));
        }

        // Returned as a new dictionary on each call; nothing is cached.
        return result;
    }

    #endregion

    #region Display names

    /// <summary>
    /// The C4Model name of the diagram type (for messages).
    /// </summary>
    public static string DiagramTypeName(C4DiagramType diagramType) =>
        diagramType switch
        {
            C4DiagramType.SystemLandscape => "System Landscape",
            _ => diagramType.ToString()
        };

    /// <summary>
    /// The C4Model name of the boundary type (for messages).
    /// </summary>
    public static string BoundaryTypeName(C4BoundaryType boundaryType) =>
        Normalize(boundaryType) switch
        {
            C4BoundaryType.Boundary => "Boundary",
            C4BoundaryType.SystemBoundary => "System_Boundary",
            C4BoundaryType.EnterpriseBoundary => "Enterprise_Boundary",
            C4BoundaryType.DeploymentNode => "Deployment_Node",
            _ => "Container_Boundary"
        };

    /// <summary>
    /// The display name of the entity type (for messages).
    /// </summary>
    public static string EntityTypeName(C4NodeEntityType entityType) =>
        entityType switch
        {
            C4NodeEntityType.MessageType => "Message Type",
            C4NodeEntityType.EndPoint => "End Point",
            _ => entityType.ToString()
        };

    #endregion

    #region Node and boundary rule tables

    /// <summary>
    /// Both tables are built once during static initialization, after the binding arrays above.
    /// Moving these fields above those arrays would make the builders read null arrays.
    /// </summary>
    private static readonly IReadOnlyDictionary<C4ElementKind, C4NodeRule> _nodeRules = BuildNodeRules();
    /// <summary>
    /// Unknown has no key here; every lookup passes the type through Normalize first, so Unknown
    /// reads the Container Boundary rule.
    /// </summary>
    private static readonly IReadOnlyDictionary<C4BoundaryType, C4BoundaryRule> _boundaryRules = BuildBoundaryRules();

    /// <summary>
    /// A node rule: the diagram types its Elements may appear on and the
    /// entity types they may be bound to - optionally per diagram type
    /// (a Component is bound to an End Point on Component diagrams).
    /// </summary>
    private sealed record C4NodeRule(
        IReadOnlyList<C4DiagramType> DiagramTypes,
        IReadOnlyList<C4NodeEntityType> Bindings,
        IReadOnlyDictionary<C4DiagramType, IReadOnlyList<C4NodeEntityType>>? BindingsByDiagramType = null)
    {
        /// <summary>
        /// The entity types the Element may be bound to on the diagram type.
        /// </summary>
        public IReadOnlyList<C4NodeEntityType> BindingsOn(C4DiagramType diagramType) =>
            BindingsByDiagramType is not null && BindingsByDiagramType.TryGetValue(diagramType, out var bindings)
                ? bindings
                : Bindings;

        /// <summary>
        /// Every entity type the Element may be bound to on any allowed
        /// diagram type.
        /// </summary>
        public IReadOnlyList<C4NodeEntityType> AllBindings { get; } = Bindings
            .Concat(BindingsByDiagramType?.Values.SelectMany(values => values) ?? Array.Empty<C4NodeEntityType>())
            .Distinct()
            .ToArray();
    }

    /// <summary>
    /// Several kinds share one rule instance, so changing a rule here changes every kind mapped to
    /// it.
    /// </summary>
    private static IReadOnlyDictionary<C4ElementKind, C4NodeRule> BuildNodeRules()
    {
        // Person and System kinds may appear from Landscape to Component diagrams and on Dynamic
        // diagrams, bound to a System or unbound.
        var architecture = new C4NodeRule(_landscapeToComponentAndDynamic, _system);
        // Container kinds may be bound to a Service or Contract on Container, Component and
        // Dynamic diagrams.
        var technology = new C4NodeRule([C4DiagramType.Container, C4DiagramType.Component, C4DiagramType.Dynamic], _serviceOrContract);

        // A Component is bound to an End Point on a Component diagram and
        // unbound on a Dynamic diagram.
        var technologyGroup = new C4NodeRule(
            [C4DiagramType.Component, C4DiagramType.Dynamic],
            _unbound,
            new Dictionary<C4DiagramType, IReadOnlyList<C4NodeEntityType>>
            {
                [C4DiagramType.Component] = _endPoint
            });

        // Container instances appear only on Deployment diagrams and take the same Service or
        // Contract bindings as containers.
        var deployment = new C4NodeRule([C4DiagramType.Deployment], _serviceOrContract);

        // A kind missing from this map has no rule, so it is allowed on no diagram type and its
        // binding list is empty.
        return new Dictionary<C4ElementKind, C4NodeRule>
        {
            [C4ElementKind.Person] = architecture,
            [C4ElementKind.PersonExt] = architecture,
            [C4ElementKind.System] = architecture,
            [C4ElementKind.SystemExt] = architecture,
            [C4ElementKind.SystemDb] = architecture,
            [C4ElementKind.SystemDbExt] = architecture,
            [C4ElementKind.SystemQueue] = architecture,
            [C4ElementKind.SystemQueueExt] = architecture,

            [C4ElementKind.Container] = technology,
            [C4ElementKind.ContainerDb] = technology,
            [C4ElementKind.ContainerQueue] = technology,
            [C4ElementKind.ContainerExt] = technology,
            [C4ElementKind.ContainerDbExt] = technology,
            [C4ElementKind.ContainerQueueExt] = technology,

            [C4ElementKind.Component] = technologyGroup,
            [C4ElementKind.ComponentDb] = technologyGroup,
            [C4ElementKind.ComponentQueue] = technologyGroup,
            [C4ElementKind.ComponentExt] = technologyGroup,
            [C4ElementKind.ComponentDbExt] = technologyGroup,
            [C4ElementKind.ComponentQueueExt] = technologyGroup,

            [C4ElementKind.ContainerInstance] = deployment,
            [C4ElementKind.ContainerInstanceExt] = deployment,
            [C4ElementKind.InfrastructureNode] = new C4NodeRule([C4DiagramType.Deployment], _unbound)
        };
    }

    /// <summary>
    /// A boundary rule: the diagram types its Boundaries may appear on, the
    /// entity types they may be bound to (besides a Domain), and whether
    /// they may carry a Domain.
    /// </summary>
    private sealed record C4BoundaryRule(
        IReadOnlyList<C4DiagramType> DiagramTypes,
        bool AllowsDomain,
        IReadOnlyList<C4NodeEntityType> Bindings);

    /// <summary>
    /// Only Enterprise and the generic Boundary may carry a Domain, and neither takes an entity
    /// binding. The System and Container Boundaries take the entities that SubjectBoundaryBinding
    /// derives for them.
    /// </summary>
    private static IReadOnlyDictionary<C4BoundaryType, C4BoundaryRule> BuildBoundaryRules() =>
        new Dictionary<C4BoundaryType, C4BoundaryRule>
        {
            [C4BoundaryType.EnterpriseBoundary] = new([C4DiagramType.SystemLandscape, C4DiagramType.Context, C4DiagramType.Dynamic], true, _unbound),
            [C4BoundaryType.Boundary] = new(_landscapeToComponentAndDynamic, true, _unbound),
            [C4BoundaryType.SystemBoundary] = new([C4DiagramType.Container, C4DiagramType.Dynamic], false, _system),
            [C4BoundaryType.ContainerBoundary] = new([C4DiagramType.Component, C4DiagramType.Dynamic], false, _serviceOrContract),
            [C4BoundaryType.DeploymentNode] = new([C4DiagramType.Deployment], false, _unbound)
        };

    #endregion

    #region Message formatting helpers

    /// <summary>
    /// True when no entity type is chosen (null or
    /// <see cref="C4NodeEntityType.NoEntityType">NoEntityType</see>).
    /// </summary>
    private static bool IsNoEntityType(C4NodeEntityType? entityType) =>
        !entityType.HasValue || entityType.Value == C4NodeEntityType.NoEntityType;

    /// <summary>
    /// Checks only the first letter against the vowels. For example, "End Point" becomes "an End
    /// Point" and "Service" becomes "a Service". The length guard keeps an empty name from being
    /// indexed.
    /// </summary>
    private static string WithArticle(string name) =>
        name.Length > 0 && "AEIOU".Contains(char.ToUpperInvariant(name[0]))
            ? $"an {name}"
            : $"a {name}";

    /// <summary>
    /// Joins entity types with articles, e.g. [Service, Contract] becomes "a Service or a
    /// Contract".
    /// </summary>
    private static string JoinEntityTypes(IEnumerable<C4NodeEntityType> entityTypes) =>
        string.Join(" or ", entityTypes.Select(type => WithArticle(EntityTypeName(type))));

    /// <summary>
    /// Joins diagram types with commas using display names, e.g. [SystemLandscape, Context] becomes
    /// "System Landscape, Context".
    /// </summary>
    private static string JoinDiagramTypes(IEnumerable<C4DiagramType> diagramTypes) =>
        string.Join(", ", diagramTypes.Select(DiagramTypeName));

    #endregion
}
