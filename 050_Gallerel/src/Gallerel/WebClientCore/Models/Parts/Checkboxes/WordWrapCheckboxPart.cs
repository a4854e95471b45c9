/*
 * View model for a word wrap checkbox. It supplies an element id, a label and an Angular model
 * name, each falling back to a default when blank. It can also emit an ng-init attribute that
 * forces the model to true or false when the checkbox renders.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore.Models.Parts.Filters;
using System;

namespace Gallerel.WebClientCore.Models.Parts.Checkboxes
{
    /// <summary>
    /// Render a "Word wrap" checkbox.
    /// </summary>
    public class WordWrapCheckboxPart
    {
        /// <summary>
        /// Cache for Id. Once it is filled, later reads return the same id; setting it to a blank
        /// value makes the next read generate a new one.
        /// </summary>
        private string _internalId;

        /// <summary>
        /// Html Attribute Property: id and [for].
        /// </summary>
        /// <remarks>When initialized it returns [WordWrap{0}] where {0} is a unique number across the application.</remarks>
        public string Id { get { if (string.IsNullOrWhiteSpace(_internalId)) _internalId = $"WordWrap{SingletonId.Instance.GetNext()}"; return _internalId; } set { _internalId = value; } }

        /// <summary>
        /// Default value: 'Word wrap'.
        /// </summary>
        public string DisplayName { get { if (string.IsNullOrWhiteSpace(_displayName)) _displayName = "Word wrap"; return _displayName; } set { _displayName = value; } }

        /// <summary>
        /// Backing field for DisplayName, filled with "Word wrap" on the first read while it is
        /// blank.
        /// </summary>
        private string _displayName;

        /// <summary>
        /// Is the label on the checkbox hidden?.
        /// </summary>
        public bool HideLabelText = false;

        /// <summary>
        /// Null, empty and whitespace all fall back to "lineWrapping". BaseFilterPart, by contrast,
        /// replaces only null.
        /// </summary>
        public virtual string NgModel { get { return !string.IsNullOrWhiteSpace(ngModel) ? ngModel : "lineWrapping"; } set { ngModel = value; } }

        /// <summary>
        /// If set to false or true, the ng-init will reset the NgModel.
        /// </summary>
        public bool? InitValue { get; set; }


        public HtmlString NgInit
        {
            get
            {
                // When InitValue is null, no attribute is written and the model keeps whatever
                // value it already has.
                if (InitValue.HasValue)
                {
                    string assignment = (InitValue == true) ? "true" : "false";

                    // Reads NgModel here, so a custom model name is used. Example: InitValue false
                    // with the default model gives ng-init="lineWrapping=false".
                    return new HtmlString($"ng-init=\"{NgModel}={assignment}\"");
                }

                return HtmlString.Empty;
            }
        }

        private string ngModel;
    }
}
