/*
 * Treats two stylesheets as equal when the name, description, template, template type and the HTML
 * and JSON flags all match, with strings compared case-sensitively. GetHashCode chains the same
 * six fields, so equal stylesheets hash alike.
 */
#nullable enable
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer comparing entire Stylesheet entity.
/// </summary>
public class Stylesheet_Data_Comparer : IEqualityComparer<Stylesheet>
{
    /// <inheritdoc/>
    public bool Equals(Stylesheet? x, Stylesheet? y)
    {
        // The same reference, or two nulls, is equal; a single null is not.
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;

        // The && chain stops at the first field that differs.
        return string.Compare(x.Name, y.Name) == 0
                && string.Compare(x.Description, y.Description) == 0
                && string.Compare(x.Template, y.Template) == 0
                && x.TemplateType == y.TemplateType
                && x.RenderAsHTML == y.RenderAsHTML
                && x.ContentIsJson == y.ContentIsJson;
    }
    
    /// <inheritdoc/>
    public int GetHashCode(Stylesheet obj)
    {
        // Starts from the name hash, or -1 if the name is null. Each following field is mixed in
        // by multiplying by 16777619 and XORing, with -2 and -3 used for a null description and
        // template.
        if (obj is not null)
            return ((((((((obj.Name is null ? -1 : obj.Name.GetHashCode()) * 16777619)
                                ^ (obj.Description is null ? -2 : obj.Description.GetHashCode())) * 16777619)
                            ^ (obj.Template is null ? -3 : obj.Template.GetHashCode())) * 16777619)
                        ^ obj.TemplateType.GetHashCode()) * 16777619
                        ^ obj.RenderAsHTML.GetHashCode()) * 16777619
                        ^ obj.ContentIsJson.GetHashCode();

        return 0;
    }
}
