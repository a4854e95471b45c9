/*
 * Settings for the custom metadata default table layout: whether the create and restore button
 * attributes are emitted, and which Angular manager the table uses. Both have defaults, so an
 * empty instance renders the BrowseAndModify wiring.
 */
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts;

public class CustomMetaDataDefaultTableLayoutPart : BasePart
{
    /// <summary>
    /// Surface-specific attributes on the table's child create-/restore-button component tags.
    ///
    /// Defaults to BrowseAndModify-only wiring (the page exposes both Create and Restore,
    /// gated by per-button <c>auth-perm create-or-modify</c>). Pass a different value to flip
    /// the surface to a different <c>AuthenticationMode</c>:
    ///
    /// <c>create-or-modify button show-new open-new="openNew()" button-id="create-metadata-button" condition="hasRepositoryPermission"</c>
    /// <c>create-or-modify button show-recycle open-recycle="restoreMetaData()" button-id="restore-metadata-button" open-recycle-condition-function="selectedMetadataEntityHasStagedVersion()" condition="hasRepositoryPermission"</c>
    ///
    /// Surfaces with no Create/Restore controls (e.g. the IntegrationController Catalogue tab)
    /// pass <c>false</c> to suppress these attributes entirely.
    /// </summary>
    public bool ShowButtons { get; set; } = true;

    /// <summary>
    /// Defaults to customMetaDataManager. A page whose manager has another name must override this,
    /// or the table binds to nothing.
    /// </summary>
    public string NgManager { get; set; } = "customMetaDataManager";
}
