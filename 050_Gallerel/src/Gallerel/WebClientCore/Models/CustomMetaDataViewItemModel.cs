/*
 * Describes one custom metadata item for a view. A constructor fills in which item to show, or
 * leaves the item unset for preview, and sets the loading and display flags. Every constructor
 * assigns UniqueName and DeferredLoading itself, so those two property initializers only matter to
 * object-initializer code that skips the constructors.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.WebClientCore.Models
{
    public class CustomMetaDataViewItemModel
    {
        /// <summary>
        /// Takes the id and repository type from the item through its two getters. It always turns
        /// preview off, because a concrete item is being shown.
        /// </summary>
        public CustomMetaDataViewItemModel(ICustomMetaDataItem item, string uniqueName = "", bool deferLoading = true)
        {
            Id = item.GetItemId();
            Types = item.GetCustomMetaDataRepositoryType();
            UniqueName = uniqueName;
            PreviewMode = false;
            DeferredLoading = deferLoading;
        }

        public CustomMetaDataViewItemModel(int id, CustomMetaDataRepositoryTypes type, string uniqueName = "", bool deferLoading = true)
        {
            Id = id;
            Types = type;
            UniqueName = uniqueName;
            PreviewMode = false;
            DeferredLoading = deferLoading;
        }

        /// <summary>
        /// Used when there is no stored item. Id stays null, Types gets the enum's default value,
        /// and PreviewMode defaults to true here, unlike the two item-based constructors.
        /// </summary>
        public CustomMetaDataViewItemModel(string uniqueName = "", bool previewMode = true, bool deferLoading = true)
        {
            Id = default(int?);
            Types = default(CustomMetaDataRepositoryTypes);
            UniqueName = uniqueName;
            PreviewMode = previewMode;
            DeferredLoading = deferLoading;
        }

        /// <summary>
        /// Runs the preview constructor first, so Id, Types and the preview and loading flags are
        /// set the same way. Only then does it record the two extra display flags.
        /// </summary>
        public CustomMetaDataViewItemModel(string uniqueName, bool showRuntimeRules, bool isInOverview, bool previewMode = true, bool deferLoading = true)
            : this(uniqueName, previewMode, deferLoading)
        {
            ShowRuntimeRules = showRuntimeRules;
            IsInOverview = isInOverview;
        }

        public int? Id { get; set; }

        public CustomMetaDataRepositoryTypes Types { get; set; }

        public bool PreviewMode { get; set; }

        public bool DeferredLoading { get; set; } = true;

        public string UniqueName { get; set; } = string.Empty;

        public bool ShowRuntimeRules { get; set; }

        public bool IsInOverview { get; set; }
    }
}
