/*
 * Works out which Custom Meta Data Repository Types a principal may view, edit or search, as a
 * combined flags value. Each method ORs in one flag per Repository Type whose feature is switched
 * on and whose right Permission.IsPermitted finds in the list. Viewing uses the Read rights and
 * editing uses the Modify rights. Search is derived from those two results. The last two methods
 * give a display name for one type and check that a value is exactly one type.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Permissions;

/// <summary>
/// Permission rules for Repository Types enabled on Custom Meta Data.
/// </summary>
public static class CustomMetaDataRepositoryTypePermissions
{
    /// <summary>
    /// Repository Types the principal may view for Custom Meta Data.
    /// </summary>
    public static CustomMetaDataRepositoryTypes PermittedToView(List<Permission> permissions, bool useContracts, bool bpmEnabled, bool mapifyEnabled)
    {
        // Starting at None means a principal with no matching rights gets None.
        CustomMetaDataRepositoryTypes result = CustomMetaDataRepositoryTypes.None;

        void add(PermissionObjectTypes permission, CustomMetaDataRepositoryTypes repositoryType, bool featureEnabled)
        {
            // A switched-off feature never adds its flag, whatever rights the principal holds.
            if (!featureEnabled)
            {
                return;
            }

            // A null permission list is treated as empty, so every check fails instead of
            // throwing.
            if (Permission.IsPermitted(permissions ?? [], permission))
            {
                result |= repositoryType;
            }
        }

        add(PermissionObjectTypes.Repository_Integrations, CustomMetaDataRepositoryTypes.Integrations, true);
        add(PermissionObjectTypes.Repository_Services, CustomMetaDataRepositoryTypes.Services, true);
        add(PermissionObjectTypes.Repository_MessageTypes, CustomMetaDataRepositoryTypes.MessageTypes, true);
        add(PermissionObjectTypes.Repository_EndPoints, CustomMetaDataRepositoryTypes.EndPoints, true);
        add(PermissionObjectTypes.Repository_Systems, CustomMetaDataRepositoryTypes.Systems, true);
        // Contracts count only when the repository uses contracts.
        add(PermissionObjectTypes.Repository_Contracts, CustomMetaDataRepositoryTypes.Contracts, useContracts);
        // Resources are viewable through the MonitorViews right rather than a Repository right.
        add(PermissionObjectTypes.MonitorViews, CustomMetaDataRepositoryTypes.Resources, true);
        add(PermissionObjectTypes.Repository_Articles, CustomMetaDataRepositoryTypes.Articles, true);
        add(PermissionObjectTypes.Repository_BPMs, CustomMetaDataRepositoryTypes.BPMs, bpmEnabled);
        // Domains have no switch of their own; they follow
        // ProductFeatureLicences.AreDomainsLicensed for the BPM and Mapify settings, here and in
        // PermittedToEdit.
        add(PermissionObjectTypes.Repository_Domains, CustomMetaDataRepositoryTypes.Domains, ProductFeatureLicences.AreDomainsLicensed(bpmEnabled, mapifyEnabled));
        add(PermissionObjectTypes.Repository_Maps, CustomMetaDataRepositoryTypes.Maps, mapifyEnabled);
        add(PermissionObjectTypes.Repository_C4DiagramSets, CustomMetaDataRepositoryTypes.C4Diagrams, mapifyEnabled);

        return result;
    }

    /// <summary>
    /// True when at least one enabled Repository Type offers search.
    /// </summary>
    public static bool PermittedToSearchItems(List<Permission> permissions, bool isAdministrator, bool useContracts, bool bpmEnabled, bool mapifyEnabled)
    {
        // A principal holding only the Systems Read right gets false. One holding only the Maps
        // Read right with Mapify on gets true. An administrator with no rights gets true through
        // the Resources flag that PermittedToEdit adds.
        return PermittedToEdit(permissions, isAdministrator, useContracts, bpmEnabled, mapifyEnabled) != CustomMetaDataRepositoryTypes.None
            || (PermittedToView(permissions, useContracts, bpmEnabled, mapifyEnabled) & CustomMetaDataRepositoryTypes.Maps) != 0;
    }

    /// <summary>
    /// Repository Types the principal may edit for Custom Meta Data.
    /// </summary>
    public static CustomMetaDataRepositoryTypes PermittedToEdit(List<Permission> permissions, bool isAdministrator, bool useContracts, bool bpmEnabled, bool mapifyEnabled)
    {
        CustomMetaDataRepositoryTypes result = CustomMetaDataRepositoryTypes.None;

        void add(PermissionObjectTypes permission, CustomMetaDataRepositoryTypes repositoryType, bool featureEnabled)
        {
            if (!featureEnabled)
            {
                return;
            }

            if (Permission.IsPermitted(permissions ?? [], permission))
            {
                result |= repositoryType;
            }
        }

        add(PermissionObjectTypes.Repository_Integration_Modify, CustomMetaDataRepositoryTypes.Integrations, true);
        add(PermissionObjectTypes.Repository_Service_Modify, CustomMetaDataRepositoryTypes.Services, true);
        add(PermissionObjectTypes.Repository_MessageType_Modify, CustomMetaDataRepositoryTypes.MessageTypes, true);
        add(PermissionObjectTypes.Repository_EndPoint_Modify, CustomMetaDataRepositoryTypes.EndPoints, true);
        add(PermissionObjectTypes.Repository_System_Modify, CustomMetaDataRepositoryTypes.Systems, true);
        add(PermissionObjectTypes.Repository_Contract_Modify, CustomMetaDataRepositoryTypes.Contracts, useContracts);
        add(PermissionObjectTypes.Repository_Article_Modify, CustomMetaDataRepositoryTypes.Articles, true);
        add(PermissionObjectTypes.Repository_BPM_Modify, CustomMetaDataRepositoryTypes.BPMs, bpmEnabled);
        add(PermissionObjectTypes.Repository_Domain_Modify, CustomMetaDataRepositoryTypes.Domains, ProductFeatureLicences.AreDomainsLicensed(bpmEnabled, mapifyEnabled));
        add(PermissionObjectTypes.Repository_Map_Modify, CustomMetaDataRepositoryTypes.Maps, mapifyEnabled);

        // Resources have no Modify right in the list above, so only administrators may edit them;
        // C4 Diagrams are never editable here.
        if (isAdministrator)
        {
            result |= CustomMetaDataRepositoryTypes.Resources;
        }

        return result;
    }

    /// <summary>
    /// Display name for one Repository Type.
    /// </summary>
    public static string GetDisplayName(CustomMetaDataRepositoryTypes repositoryType)
    {
        // None or a combination of flags has no case and falls back to the enum's own text.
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
            CustomMetaDataRepositoryTypes.C4Diagrams => "C4 Diagrams",
            _ => repositoryType.ToString(),
        };
    }

    /// <summary>
    /// True when <paramref name="repositoryType"/> is exactly one concrete Repository Type.
    /// </summary>
    public static bool IsSingleRepositoryType(CustomMetaDataRepositoryTypes repositoryType)
    {
        // For example, 8 gives 8 & 7 = 0 and 8 & 4095 = 8, so true. 12 gives 12 & 11 = 8, so
        // false. Zero and negative values fail the first test.
        var value = (int)repositoryType;
        // 4095 covers the twelve Repository Type flags.
        return value > 0 && (value & (value - 1)) == 0 && (value & 4095) == value;
    }
}
