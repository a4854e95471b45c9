using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore.Models.Parts.Filters;

namespace Gallerel.WebClientCore.Models.Parts.Checkboxes;

/// <summary>
///     Wordwrap checkbox partial
/// </summary>
public class WordWrapCheckboxPart
{

    private string _internalId;
    private string _displayName;
    private string ngModel;
    public bool HideLabelText = false;

    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public string Id
    {
        get
        {
            // The id is generated once and cached. Repeated reads in one view, such as a label's
            // "for" and the input's "id", therefore match. Each instance takes the next number
            // from the shared counter.
            if (string.IsNullOrWhiteSpace(_internalId))
            {
                _internalId = $"WordWrap{SingletonId.Instance.GetNext()}";
            }

            return _internalId;
        }
        set
        {
            _internalId = value;
        }
    }

    /// <summary>
    /// Gets or sets the display name.
    /// </summary>
    /// <value>
    /// The display name.
    /// </value>
    public string DisplayName
    {
        get
        {
            if (string.IsNullOrWhiteSpace(_displayName))
            {
                // Empty or whitespace names are replaced by the default, and the default is stored
                // for later reads.
                _displayName = "Word wrap";
            }

            return _displayName;
        }
        set
        {
            _displayName = value;
        }
    }

    /// <summary>
    /// Gets or sets the name of the named model.
    /// </summary>
    /// <value>
    /// The name of the named model.
    /// </value>
    public virtual string NgModel
    {
        get
        {
            // Fallback om man inte skickar in Named Model
            if (!string.IsNullOrWhiteSpace(ngModel))
            {
                return ngModel;
            }

            // This is the default scope variable the checkbox binds to.
            return "lineWrapping";
        }
        set
        {
            ngModel = value;
        }
    }

    /// <summary>
    /// Gets or sets the init value.
    /// </summary>
    /// <value>
    /// The init value.
    /// </value>
    public bool? InitValue { get; set; }

    /// <summary>
    /// Gets the ng init.
    /// </summary>
    /// <value>
    /// The ng init.
    /// </value>
    public HtmlString NgInit
    {
        get
        {
            if (InitValue.HasValue)
            {
                var value = InitValue.Value ? "true" : "false";
                // Example: default NgModel with InitValue false renders
                // ng-init="lineWrapping=false".
                return new HtmlString($"ng-init=\"{NgModel}={value}\"");
            }

            // When InitValue is null, no ng-init is emitted, so the scope keeps whatever value it
            // already has.
            return HtmlString.Empty;
        }
    }
}
