/*
 * Decides whether a caller may read the Repository Type behind a C4 node or article link entity,
 * and which Repository rights a C4 read, design save or import lacks. C4NodeEntityPermissions maps
 * an entity type to a MapType and hands the view check to MapTypePermissions unless the caller is
 * an administrator. C4RepositoryAccessRule keeps one EntityRights entry per Repository Type and
 * three sets of them. GetMissing walks the sets a use needs and asks the caller's isPermitted
 * about each right. Message then turns the resulting list into one text for the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config.Permissions;

/// <summary>
/// The Repository Type an entity's view permission is checked against.
///
/// MapType.None means the entity type maps to no Repository Type and is never readable.
/// A C4 node entity type is resolved through the Article link entity type with the same value.
/// </summary>
public static class C4NodeEntityPermissions
{
    /// <summary>The map type of one C4 node entity type.</summary>
    public static MapType MapTypeFor(C4NodeEntityType type)
    {
        // The zero value maps to None. Any other value is cast to the ArticleLinkEntityType with
        // the same number, so the two enums must keep matching values for the kinds they share.
        if (type != default)
        {
            return MapTypeFor((ArticleLinkEntityType)type);
        }

        return MapType.None;
    }

    /// <summary>
    /// Any value without a case maps to None, which CanRead treats as never readable.
    /// </summary>
    public static MapType MapTypeFor(ArticleLinkEntityType type) =>
        type switch
        {
            ArticleLinkEntityType.System => MapType.System,
            ArticleLinkEntityType.Service => MapType.Service,
            ArticleLinkEntityType.Integration => MapType.Integration,
            ArticleLinkEntityType.Contract => MapType.Contract,
            ArticleLinkEntityType.MessageType => MapType.MessageType,
            ArticleLinkEntityType.EndPoint => MapType.EndPoint,
            ArticleLinkEntityType.Domain => MapType.Domain,
            _ => MapType.None,
        };

    /// <summary>Whether a principal (Administrator bypasses) may READ an entity's Repository Type.</summary>
    public static bool CanRead(C4NodeEntityType type, List<Permission> permissions, bool isAdministrator)
    {
        MapType mapType = MapTypeFor(type);

        // The None check comes before the administrator bypass, so even an administrator cannot
        // read an entity type that has no Repository Type.
        if (mapType == MapType.None)
        {
            return false;
        }

        return isAdministrator || MapTypePermissions.CanView(mapType, permissions, false);
    }

    /// <summary>
    /// Applies the same rule as the C4 node overload directly to an article link type.
    /// </summary>
    public static bool CanRead(ArticleLinkEntityType type, List<Permission> permissions, bool isAdministrator)
    {
        MapType mapType = MapTypeFor(type);

        if (mapType == MapType.None)
        {
            return false;
        }

        return isAdministrator || MapTypePermissions.CanView(mapType, permissions, false);
    }
}

/// <summary>One Repository right a caller is missing, named so the caller can be told which right it needs.</summary>
public sealed class C4MissingRight
{
    public C4MissingRight(PermissionObjectTypes permission, string name, C4RepositoryRightKind right)
    {
        this.Permission = permission;
        Name = name;
        Right = right;
    }

    /// <summary>The missing Repository right.</summary>
    public PermissionObjectTypes Permission { get; }

    /// <summary>The Repository Type missing it - Systems, Services, Integrations, Contracts, Message Types, End Points or Domains.</summary>
    public string Name { get; }

    /// <summary>What is missing: Read / Create / Modify.</summary>
    public C4RepositoryRightKind Right { get; }
}

/// <summary>
/// The Repository rights a C4 operation needs, and the ones a caller is missing.
///
///  - Every use needs the Read right on each Repository Type (Contracts only when the repository uses contracts).
///  - A design save also needs Create and Modify on Systems, Services, Integrations, Contracts and Domains.
///  - An import also needs Create on Systems, Services and Domains.
///
/// Administrators hold them all.
/// </summary>
public static class C4RepositoryAccessRule
{
    // The Read, Create and Modify rights of one Repository Type.
    private sealed class EntityRights
    {
        /// <summary>
        /// isContract marks the one entry that AddMissing skips when the repository does not use
        /// contracts.
        /// </summary>
        public EntityRights(string name, PermissionObjectTypes read, PermissionObjectTypes create, PermissionObjectTypes modify, bool isContract = false)
        {
            Name = name;
            Read = read;
            Create = create;
            Modify = modify;
            IsContract = isContract;
        }

        public string Name { get; }

        public PermissionObjectTypes Read { get; }

        public PermissionObjectTypes Create { get; }

        public PermissionObjectTypes Modify { get; }

        /// <summary>Contracts count only when the repository uses contracts.</summary>
        public bool IsContract { get; }
    }

    /// <summary>
    /// Each entry pairs the display name used by Message with the Read, Create and Modify rights of
    /// one Repository Type; the sets below share these entries.
    /// </summary>
    private static readonly EntityRights Systems = new("Systems", PermissionObjectTypes.Repository_Systems, PermissionObjectTypes.Repository_System_Create, PermissionObjectTypes.Repository_System_Modify);
	private static readonly EntityRights Services = new("Services", PermissionObjectTypes.Repository_Services, PermissionObjectTypes.Repository_Service_Create, PermissionObjectTypes.Repository_Service_Modify);
	private static readonly EntityRights Integrations = new("Integrations", PermissionObjectTypes.Repository_Integrations, PermissionObjectTypes.Repository_Integration_Create, PermissionObjectTypes.Repository_Integration_Modify);
    private static readonly EntityRights Contracts = new("Contracts", PermissionObjectTypes.Repository_Contracts, PermissionObjectTypes.Repository_Contract_Create, PermissionObjectTypes.Repository_Contract_Modify, isContract: true);
    private static readonly EntityRights MessageTypes = new("Message Types", PermissionObjectTypes.Repository_MessageTypes, PermissionObjectTypes.Repository_MessageType_Create, PermissionObjectTypes.Repository_MessageType_Modify);
	private static readonly EntityRights EndPoints = new("End Points", PermissionObjectTypes.Repository_EndPoints, PermissionObjectTypes.Repository_EndPoint_Create, PermissionObjectTypes.Repository_EndPoint_Modify);

    private static readonly EntityRights Domains = new("Domains", PermissionObjectTypes.Repository_Domains, PermissionObjectTypes.Repository_Domain_Create, PermissionObjectTypes.Repository_Domain_Modify);

    /// <summary>What every operation reads, whether or not it writes.</summary>
    private static readonly EntityRights[] ReadSet = { Systems, Services, Integrations, Contracts, MessageTypes, EndPoints, Domains };

    /// <summary>A DESIGN save needs Create and Modify on each written entity (Systems, Services, Integrations, Contracts, Domains).</summary>
    private static readonly EntityRights[] DesignSet = { Systems, Services, Integrations, Contracts, Domains };

    /// <summary>An IMPORT creates the System, its Services and the Domains it links.</summary>
    private static readonly EntityRights[] ImportSet = { Systems, Services, Domains };

		/// <summary>The Read right of each Repository Type a C4 node entity type stands for; null for any other type.</summary>
		public static PermissionObjectTypes? ReadRightFor(C4NodeEntityType entityType)
	{
		// Any value without a case gives null; the Domains Read right is exposed separately
		// through DomainsReadRight.
		return entityType switch
			{
				C4NodeEntityType.System => Systems.Read,
				C4NodeEntityType.Service => Services.Read,
				C4NodeEntityType.Integration => Integrations.Read,
				C4NodeEntityType.Contract => Contracts.Read,
				C4NodeEntityType.MessageType => MessageTypes.Read,
				C4NodeEntityType.EndPoint => EndPoints.Read,
				_ => null,
			};
	}

		/// <summary>The Read right on Domains.</summary>
		public static PermissionObjectTypes DomainsReadRight => Domains.Read;

    /// <summary>
    /// The missing rights as one sentence per right kind - Read, Create and Modify.
    /// An empty list is an empty string.
    /// </summary>
    public static string Message(IReadOnlyList<C4MissingRight> missing)
	{
		// Null and empty both mean nothing is missing, so no message is produced.
		if (missing == null || missing.Count == 0)
		{
			return string.Empty;
		}

		List<string> parts = new() { "C4 needs more Repository rights." };

		// The kinds are walked in a fixed order, so the sentences always read Read, Create, Modify
		// whatever order the list has; names keep their list order.
		foreach (C4RepositoryRightKind kind in new[]
		         {
			         C4RepositoryRightKind.Read, C4RepositoryRightKind.Create,
			         C4RepositoryRightKind.Modify,
		         })
		{
			string[] names = missing.Where(right => right.Right == kind).Select(right => right.Name).ToArray();

			if (names.Length > 0)
			{
				// For example, missing Systems Create, Domains Create and Contracts Read gives: C4
				// needs more Repository rights. You need read access to: Contracts. You need
				// create access to: Systems, Domains. Ask an Administrator to add them to one of
				// your Roles.
				parts.Add($"You need {kind.ToString().ToLowerInvariant()} access to: {string.Join(", ", names)}.");
			}
		}

		parts.Add("Ask an Administrator to add them to one of your Roles.");

		return string.Join(" ", parts);
	}

	/// <summary>Adds each right of the set the principal is missing - a contract contributes only when the repository uses contracts.</summary>
	private static void AddMissing(List<C4MissingRight> missing, EntityRights[] entities, C4RepositoryRightKind kind, Func<PermissionObjectTypes, bool> isPermitted, bool useContracts)
	{
		foreach (EntityRights entity in entities)
		{
			// A skipped contract right is neither checked nor reported while contracts are off.
			if (entity.IsContract && !useContracts)
			{
				continue;
			}

			// Any kind other than Read or Create selects the Modify right.
			PermissionObjectTypes permission = kind == C4RepositoryRightKind.Read ? entity.Read : kind == C4RepositoryRightKind.Create ? entity.Create : entity.Modify;

			// Each missing right becomes its own entry, so a type lacking both Create and Modify
			// appears twice.
			if (!isPermitted(permission))
			{
				missing.Add(new C4MissingRight(permission, entity.Name, kind));
			}
		}
	}

    /// <summary>Names the Repository rights a C4 use needs that the caller is missing.</summary>
    public static IReadOnlyList<C4MissingRight> GetMissing(C4RepositoryUse use, Func<PermissionObjectTypes, bool> isPermitted, bool useContracts, bool isAdmin)
    {
        // The null check runs before the administrator shortcut, so a null callback throws even
        // for administrators.
        if (isPermitted == null)
        {
            throw new ArgumentNullException(nameof(isPermitted));
        }

        List<C4MissingRight> missing = new();

        if (isAdmin)
        {
            // Administrators get an empty list, and isPermitted is never called for them.
            return missing;
        }

        // Every use needs the Repository reads.
        AddMissing(missing, ReadSet, C4RepositoryRightKind.Read, isPermitted, useContracts);

        switch (use)
        {
            case C4RepositoryUse.Design:       
                {
                    // All Create rights are added before any Modify right, so the list groups by
                    // kind. With contracts off and no rights at all, a design save reports 6
                    // reads, 4 creates and 4 modifies, 14 entries in all.
                    AddMissing(missing, DesignSet, C4RepositoryRightKind.Create, isPermitted, useContracts);
                    AddMissing(missing, DesignSet, C4RepositoryRightKind.Modify, isPermitted, useContracts);
                    return missing;
                }
            case C4RepositoryUse.Import:            
                // ImportSet holds no contract entry, so useContracts affects only the reads here.
                AddMissing(missing, ImportSet, C4RepositoryRightKind.Create, isPermitted, useContracts);
                return missing;
            case C4RepositoryUse.Read:
                return missing;
            default:
                // A value outside the three known uses throws rather than falling back to the read
                // check alone.
                throw new ArgumentOutOfRangeException(nameof(use), use, "Unknown C4 Repository use.");
        }
    }
}
