/*
 * Computes bit-flag sets of custom metadata repository types that a user may view or edit. Each
 * type's permission object is checked against the user's permission list, and some types are also
 * gated on feature switches. Both methods build their result through a local Add helper, which ORs
 * a flag into an accumulator only when the feature is on and Permission.IsPermitted passes.
 * GetDisplayName labels single flags, and IsSingleRepositoryType tests whether a value is exactly
 * one bit within the low twelve bits.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config.Permissions;

public static class CustomMetaDataRepositoryTypePermissions
{
    /// <summary>
    /// Returns the flags the user may VIEW under CustomMetaData.
    /// </summary>
    public static CustomMetaDataRepositoryTypes PermittedToView(List<Permission>? permissions, bool useContracts, bool bpmEnabled, bool mapifyEnabled)
    {
        // The accumulator starts at None, so a user with no matching permissions, or with only
        // permissions for disabled features, gets None back.
        var repositoryTypes = CustomMetaDataRepositoryTypes.None;

        // The local function captures both the accumulator and the permission list. Because
        // featureEnabled is tested first, IsPermitted is not called at all for a switched-off
        // feature. A null list is replaced by an empty one before each check.
        void Add(PermissionObjectTypes permission, CustomMetaDataRepositoryTypes repositoryType, bool featureEnabled)
        {
            if (featureEnabled && Permission.IsPermitted(permissions ?? new List<Permission>(), permission, null))
            {
                repositoryTypes |= repositoryType;
            }
        }

        Add(PermissionObjectTypes.Repository_Integrations, CustomMetaDataRepositoryTypes.Integrations, true);
        Add(PermissionObjectTypes.Repository_Services, CustomMetaDataRepositoryTypes.Services, true);
        Add(PermissionObjectTypes.Repository_MessageTypes, CustomMetaDataRepositoryTypes.MessageTypes, true);
        Add(PermissionObjectTypes.Repository_EndPoints, CustomMetaDataRepositoryTypes.EndPoints, true);
        Add(PermissionObjectTypes.Repository_Systems, CustomMetaDataRepositoryTypes.Systems, true);
        // Contracts can only be granted when useContracts is true, whatever the user's
        // permissions.
        Add(PermissionObjectTypes.Repository_Contracts, CustomMetaDataRepositoryTypes.Contracts, useContracts);
        // The Resources flag comes from the MonitorViews permission rather than from a Repository_
        // permission.
        Add(PermissionObjectTypes.MonitorViews, CustomMetaDataRepositoryTypes.Resources, true);
        Add(PermissionObjectTypes.Repository_Articles, CustomMetaDataRepositoryTypes.Articles, true);
        // BPMs and Domains both depend on bpmEnabled, so turning it off removes both flags
        // together.
        Add(PermissionObjectTypes.Repository_BPMs, CustomMetaDataRepositoryTypes.BPMs, bpmEnabled);
        Add(PermissionObjectTypes.Repository_Domains, CustomMetaDataRepositoryTypes.Domains, bpmEnabled);
        // Maps and C4Diagrams both depend on mapifyEnabled.
        Add(PermissionObjectTypes.Repository_Maps, CustomMetaDataRepositoryTypes.Maps, mapifyEnabled);
        Add(PermissionObjectTypes.Repository_C4DiagramSets, CustomMetaDataRepositoryTypes.C4Diagrams, mapifyEnabled);

        return repositoryTypes;
    }

    /// <summary>
    /// Returns the flags the user may ADD/UPDATE under CustomMetaData.
    /// Administrators additionally get <see cref="CustomMetaDataRepositoryTypes.Resources"/>.
    /// </summary>
    public static CustomMetaDataRepositoryTypes PermittedToEdit(List<Permission>? permissions, bool isAdministrator, bool useContracts, bool bpmEnabled, bool mapifyEnabled)
    {
        var repositoryTypes = CustomMetaDataRepositoryTypes.None;

        void Add(PermissionObjectTypes permission, CustomMetaDataRepositoryTypes repositoryType, bool featureEnabled)
        {
            if (featureEnabled && Permission.IsPermitted(permissions ?? new List<Permission>(), permission, null))
            {
                repositoryTypes |= repositoryType;
            }
        }

        // Each edit entry uses the _Modify permission for its type. Unlike the view set,
        // C4Diagrams is never added here, and Resources comes only from the administrator flag
        // below.
        Add(PermissionObjectTypes.Repository_Integration_Modify, CustomMetaDataRepositoryTypes.Integrations, true);
        Add(PermissionObjectTypes.Repository_Service_Modify, CustomMetaDataRepositoryTypes.Services, true);
        Add(PermissionObjectTypes.Repository_MessageType_Modify, CustomMetaDataRepositoryTypes.MessageTypes, true);
        Add(PermissionObjectTypes.Repository_EndPoint_Modify, CustomMetaDataRepositoryTypes.EndPoints, true);
        Add(PermissionObjectTypes.Repository_System_Modify, CustomMetaDataRepositoryTypes.Systems, true);
        Add(PermissionObjectTypes.Repository_Contract_Modify, CustomMetaDataRepositoryTypes.Contracts, useContracts);
        Add(PermissionObjectTypes.Repository_Article_Modify, CustomMetaDataRepositoryTypes.Articles, true);
        Add(PermissionObjectTypes.Repository_BPM_Modify, CustomMetaDataRepositoryTypes.BPMs, bpmEnabled);
        Add(PermissionObjectTypes.Repository_Domain_Modify, CustomMetaDataRepositoryTypes.Domains, bpmEnabled);
        Add(PermissionObjectTypes.Repository_Map_Modify, CustomMetaDataRepositoryTypes.Maps, mapifyEnabled);

        // Administrators get Resources regardless of permissions or feature switches, and
        // non-administrators never get it for editing.
        if (isAdministrator)
        {
            repositoryTypes |= CustomMetaDataRepositoryTypes.Resources;
        }

        return repositoryTypes;
    }

    /// <summary>
    /// Returns a label for a single known flag. Any other value, such as None, C4Diagrams or a
    /// combination of flags, falls back to the enum's ToString text.
    /// </summary>
    public static string GetDisplayName(CustomMetaDataRepositoryTypes repositoryType)
    {
        return repositoryType switch
        {
            CustomMetaDataRepositoryTypes.Integrations => "Integrations",
            CustomMetaDataRepositoryTypes.Services => "Services",
            CustomMetaDataRepositoryTypes.MessageTypes => "Message Types",
            CustomMetaDataRepositoryTypes.EndPoints => "End Points",
            CustomMetaDataRepositoryTypes.Systems => "Systems",
            CustomMetaDataRepositoryTypes.Contracts => "Contracts",
            CustomMetaDataRepositoryTypes.Resources => "Resources",
            CustomMetaDataRepositoryTypes.Articles => "Articles",
            CustomMetaDataRepositoryTypes.BPMs => "BPMs",
            CustomMetaDataRepositoryTypes.Domains => "Domains",
            CustomMetaDataRepositoryTypes.Maps => "Maps",
            _ => repositoryType.ToString(),
        };
    }

    /// <summary>
    /// Returns true when the flag is exactly one of the known custom metadata repository types.
    /// </summary>
    public static bool IsSingleRepositoryType(CustomMetaDataRepositoryTypes repositoryType)
    {
        // For example, 8 passes both tests (8 & 7 is 0, and 8 & 4095 is 8), giving true. The value
        // 12 fails the power-of-two test, because 12 & 11 is 8. The value 4096 is a single bit,
        // but 4096 & 4095 is 0, so it returns false.
        var value = (int)repositoryType;

        // Rejects None (0) and any negative value, including one where the sign bit is set.
        if (value <= 0)
            return false;

        // Power-of-two check.
        if ((value & (value - 1)) != 0)
            return false;

        // Must be a known bit.
        return (value & 4095) == value;
    }
}
