using Newtonsoft.Json;

namespace Gallerel.WebClientCore.Models.Parts.Filters.Base;

/// <summary>
///     Base filter part
/// </summary>
public class BaseFilterPart
{

    /// <summary>
    /// Null means unset. Any value assigned explicitly is returned as-is, including an empty or
    /// whitespace string.
    /// </summary>
    private string ngModel;

    /// <summary>
    /// Gets or sets the name of the ng model.
    /// </summary>
    /// <value>
    /// The name of the ng model.
    /// </value>
    public virtual string NgModel
    {
        get
        {
            // Only null falls back to "filters". WordWrapCheckboxPart's NgModel also treats
            // whitespace as unset; this one does not.
            if (ngModel is not null)
            {
                return ngModel;
            }
            return "filters";
        }
        set
        {
            ngModel = value;
        }
    }
}
