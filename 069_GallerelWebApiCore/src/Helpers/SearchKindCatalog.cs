/*
 * Holds a fixed table of Quick Search kinds, each built by Item or Document, and derives per-user
 * views of it. For keeps the kinds whose type ReadableConfigItemTypes.ForSearch reports as
 * readable. It sets CanEdit from the administrator flag or the type's ModifyRight permission, then
 * orders the result by group. SectionOf maps a group to one of three sections and Without drops
 * kinds by key. KeyOf rebuilds the same key that Item and Document assign, so callers can match a
 * type against catalog keys.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
namespace Gallerel.WebAPICore.Helpers;

/// <summary>
/// The list of item kinds Quick Search understands, each with its display name,
/// group and section.
/// </summary>
public static class SearchKindCatalog
{
  public const string SectionLoggingAndMonitoring = "Logging & Monitoring";
  public const string SectionRepository = "Repository";
  public const string SectionOther = "Other";

  public const string GroupLog = "Logging";
  public const string GroupMonitor = "Monitoring";
  public const string GroupRepositoryItems = "Repository Items";
  public const string GroupArchitectureDiagrams = "Architecture Diagrams";
  public const string GroupArticles = "Articles";
  public const string GroupMetadata = "Metadata";
  public const string GroupLogManagement = "Log Management";
  public const string GroupMonitorManagement = "Monitor Management";
  public const string GroupAccessManagement = "Access Management";
  public const string GroupCustomize = "Customize";
  public const string GroupTools = "Tools";

  /// <summary>
  /// Entry order matters here: GroupRank uses the index of each group's first entry, so moving an
  /// entry can reorder the groups in For's output. The four Document entries share
  /// ConfigItemTypes.Document and differ only by key and document type.
  /// </summary>
  private static readonly SearchKind[] Kinds =
  [
    // -- Logging & Monitoring --
    Item(ConfigItemTypes.View, "Log View", GroupLog),
    Item(ConfigItemTypes.MonitorView, "Monitor View", GroupMonitor),
    Item(ConfigItemTypes.BamPrimary, "Resource", GroupMonitor),

    Item(ConfigItemTypes.SearchProperty, "Search Field", GroupLogManagement),
    Item(ConfigItemTypes.ConnectionBase, "Log Agent", GroupLogManagement),

    Item(ConfigItemTypes.BamSetBase, "Monitoring Agent", GroupMonitorManagement),
    Item(ConfigItemTypes.BamCategory, "Category", GroupMonitorManagement),
    Item(ConfigItemTypes.Application, "Application", GroupMonitorManagement),

    // -- Repository --
    Item(ConfigItemTypes.VirtualApplication, "Integration", GroupRepositoryItems),
    Item(ConfigItemTypes.System, "System", GroupRepositoryItems),
    Item(ConfigItemTypes.Service, "Service", GroupRepositoryItems),
    Item(ConfigItemTypes.Contract, "Contract", GroupRepositoryItems),
    Item(ConfigItemTypes.MessageType, "Message Type", GroupRepositoryItems),
    Item(ConfigItemTypes.EndpointBase, "End Point", GroupRepositoryItems),
    Item(ConfigItemTypes.Map, "Map", GroupRepositoryItems),
    Item(ConfigItemTypes.Orchestration, "BPM", GroupRepositoryItems),
    Item(ConfigItemTypes.Domain, "Domain", GroupRepositoryItems),

    Item(ConfigItemTypes.C4DiagramSet, "C4 Diagram Set", GroupArchitectureDiagrams),
    Item(ConfigItemTypes.C4Diagram, "C4 Diagram", GroupArchitectureDiagrams),
    Item(ConfigItemTypes.C4DiagramComponentType, "Component Type", GroupArchitectureDiagrams),

    Document(ArticleDocumentType.Article, "Article"),
    Document(ArticleDocumentType.Snippet, "Snippet"),
    Document(ArticleDocumentType.Template, "Template"),
    Document(ArticleDocumentType.DocumentProfile, "Document Profile"),

    Item(ConfigItemTypes.ImageRepository, "Image", GroupMetadata),
    Item(ConfigItemTypes.FileRepository, "File", GroupMetadata),
    Item(ConfigItemTypes.CustomField, "Custom Field", GroupMetadata),
    Item(ConfigItemTypes.CustomMetaData, "Custom Metadata", GroupMetadata),

    Item(ConfigItemTypes.Role, "Role", GroupAccessManagement),
    Item(ConfigItemTypes.User, "User", GroupAccessManagement),
    Item(ConfigItemTypes.WindowsGroup, "Windows AD Group", GroupAccessManagement),

    Item(ConfigItemTypes.DisplayFieldConfiguration, "Display Field Configuration", GroupCustomize),
    Item(ConfigItemTypes.StyleSheet, "Stylesheet", GroupCustomize),
    Item(ConfigItemTypes.Tag, "Tag", GroupCustomize),

    Item(ConfigItemTypes.UserNotification, "User Notification", GroupTools),
  ];

  public static IReadOnlyList<SearchKind> All => Kinds;

  /// <summary>
  /// Only the eight listed groups map to the two named sections. Access Management, Customize,
  /// Tools and any unrecognised string fall to SectionOther.
  /// </summary>
  public static string SectionOf(string group)
  {
    return group switch
    {
      GroupLog or GroupMonitor or GroupLogManagement or GroupMonitorManagement => SectionLoggingAndMonitoring,
      GroupRepositoryItems or GroupArchitectureDiagrams or GroupArticles or GroupMetadata => SectionRepository,
      _ => SectionOther,
    };
  }

  /// <summary>
  /// The kinds the user can browse, with <see cref="SearchKind.CanEdit"/> resolved.
  /// </summary>
  public static List<SearchKind> For(
    List<Gallerel.Libraries.Model.Config.Permission> userPermissions,
    bool isAdministrator,
    IEnumerable<string> licensedParts,
    bool useContracts,
    bool useActiveDirectoryGroups)
  {
    // A null licensedParts list becomes an empty set rather than failing.
    HashSet<string> licensed = new(licensedParts ?? []);

    HashSet<ConfigItemTypes> readable = new(ReadableConfigItemTypes.ForSearch(
      userPermissions,
      isAdministrator,
      licensed,
      useContracts,
      useActiveDirectoryGroups));

    // Filtering is by Type, so the four article kinds, which all carry ConfigItemTypes.Document,
    // appear or disappear together. The with expression gives each result its own record with
    // CanEdit set, leaving the shared table unchanged. A type for which ModifyRight returns null
    // is never editable by a non-administrator. OrderBy is stable, so kinds within one group keep
    // their table order.
    return Kinds.Where(kind => readable.Contains(kind.Type)).Select(kind => kind with
    {
      // Administrators can always edit; everyone else needs the type's modify permission.
      CanEdit = isAdministrator || (ModifyRight(kind.Type) is { } right && Gallerel.Libraries.Model.Config.Permission.IsPermitted(userPermissions, right)),
    }).OrderBy(kind => GroupRank(kind.Group)).ToList();
  }

  /// <summary>
  /// Orders groups by where they first appear in the catalog.
  /// </summary>
  private static int GroupRank(string group)
  {
    // Example: Log View is at index 0, so GroupLog ranks 0. The first Log Management entry is at
    // index 3, so that group ranks 3 and sorts after Monitoring at 1. Ranks are sort keys, not
    // consecutive numbers.
    int rank = Array.FindIndex(Kinds, kind => kind.Group == group);

    // Every kind For passes in comes from this table, so the not-found rank only matters for other
    // group strings, which sort last.
    return rank >= 0 ? rank : int.MaxValue;
  }

  private static SearchKind Item(ConfigItemTypes type, string name, string group)
  {
    // The key is the enum member name, the same value KeyOf returns for a non-document type.
    // CanEdit starts false and is set only in For.
    return new SearchKind(type.ToString(), type, null, name, group, CanEdit: false);
  }

  private static SearchKind Document(ArticleDocumentType documentType, string name)
  {
    // Article kinds are keyed by the document type name rather than by Document, so each stays
    // distinct in Without and KeyOf.
    return new SearchKind(documentType.ToString(), ConfigItemTypes.Document, documentType, name, GroupArticles, CanEdit: false);
  }

  /// <summary>
  /// The permission that allows editing items of the given type, or <c>null</c> when the
  /// type has none.
  /// </summary>
  public static PermissionObjectTypes? ModifyRight(ConfigItemTypes type)
  {
    // Documents, images and files share ManageDocuments. Views, agents, diagrams, users, roles and
    // the other unlisted types yield null, which For treats as not editable unless the user is an
    // administrator.
    return type switch
    {
      ConfigItemTypes.VirtualApplication => PermissionObjectTypes.ManageVirtualApplications,
      ConfigItemTypes.System => PermissionObjectTypes.ManageSystems,
      ConfigItemTypes.Service => PermissionObjectTypes.ManageServices,
      ConfigItemTypes.Contract => PermissionObjectTypes.ManageContracts,
      ConfigItemTypes.MessageType => PermissionObjectTypes.ManageMessageTypes,
      ConfigItemTypes.EndpointBase => PermissionObjectTypes.ManageEndpoints,
      ConfigItemTypes.Orchestration => PermissionObjectTypes.ManageOrchestrations,
      ConfigItemTypes.Domain => PermissionObjectTypes.ManageDomains,
      ConfigItemTypes.Map => PermissionObjectTypes.ManageMaps,
      ConfigItemTypes.Document or ConfigItemTypes.ImageRepository or ConfigItemTypes.FileRepository => PermissionObjectTypes.ManageDocuments,
      ConfigItemTypes.CustomField => PermissionObjectTypes.ManageCustomFields,
      ConfigItemTypes.CustomMetaData => PermissionObjectTypes.ManageCustomMetaData,
      _ => null,
    };
  }

  /// <summary>
  /// Removes the kinds whose key is listed in <paramref name="excludedKeys"/>, ignoring case.
  /// </summary>
  public static List<SearchKind> Without(IEnumerable<SearchKind> kinds, IEnumerable<string> excludedKeys)
  {
    ArgumentNullException.ThrowIfNull(kinds);

    // A null exclusion list removes nothing, and matching ignores case, so "map" excludes the Map
    // kind.
    HashSet<string> excluded = new(
      excludedKeys ?? [],
      StringComparer.OrdinalIgnoreCase);

    return kinds.Where(kind => !excluded.Contains(kind.Key)).ToList();
  }

  public static string KeyOf(ConfigItemTypes type, ArticleDocumentType? documentType)
  {
    // For Document the key is the document type name, as Document builds it, and a null
    // documentType becomes the enum's default value before its name is taken. Any other type
    // ignores documentType.
    return type == ConfigItemTypes.Document ? documentType.GetValueOrDefault().ToString() : type.ToString();
  }
}
