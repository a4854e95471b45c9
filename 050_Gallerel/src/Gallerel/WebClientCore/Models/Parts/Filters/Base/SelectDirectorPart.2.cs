using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models.Parts.Filters.Base;

/// <summary>
/// Base Select director part
/// </summary>
public class SelectDirectorPart : BaseFilterPart
{

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectDirectorPart" /> class.
    /// </summary>
    public SelectDirectorPart()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectDirectorPart" /> class.
    /// </summary>
    /// <param name="singular">The singular.</param>
    public SelectDirectorPart(string singular)
    {
        // These names feed PropertyName, which picks the form that matches IsMultiple.
        Singular = singular;
        // The plural is the singular plus "s". For example, "service" gives "services" and
        // "statusCode" gives "statusCodes".
        Plural = $"{singular}s";
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectDirectorPart" /> class.
    /// </summary>
    /// <param name="singular">The singular.</param>
    /// <param name="plural">The plural.</param>
    public SelectDirectorPart(string singular, string plural)
    {
        Singular = singular;
        // Use this overload when appending "s" does not give the right plural.
        Plural = plural;
    }

    /// <summary>
    /// Private, so PropertyName is the only way views can read these. The parameterless constructor
    /// leaves both unset.
    /// </summary>
    private string Singular { get; set; }

    private string Plural { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is multiple.
    /// Display the Property as array if true; otherwise single
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is multiple; otherwise, <c>false</c>.
    /// </value>
    public bool IsMultiple { get; set; }

    /// <summary>
    /// Gets or sets the select director.
    /// </summary>
    /// <value>
    /// The select director.
    /// </value>
    public string SelectDirector { get; set; }

    /// <summary>
    /// Gets or sets the disabled parameter.
    /// </summary>
    /// <value>
    /// The disabled parameter.
    /// </value>
    public string DisabledParameter { get; set; }

    /// <summary>
    /// Gets the ng disabled.
    /// </summary>
    /// <value>
    /// The ng disabled.
    /// </value>
    public HtmlString NgDisabled
    {
        get
        {
            // Returns the same value as NgDisabledParameter, exposed as a property for views.
            return NgDisabledParameter();
        }
    }

    /// <summary>
    /// Gets the multiple.
    /// </summary>
    /// <value>
    /// The multiple.
    /// </value>
    public HtmlString Multiple
    {
        get
        {
            // Emits the bare HTML attribute "multiple", or nothing, so it can be written straight
            // into the select tag.
            return new HtmlString(IsMultiple ? "multiple" : "");
        }
    }

    /// <summary>
    /// Gets the name of the property.
    /// </summary>
    /// <value>
    /// The name of the property.
    /// </value>
    public HtmlString PropertyName
    {
        get
        {
            // Example: with singular "system" and IsMultiple true, this gives "systems", so the
            // bound property is named as an array.
            return new HtmlString(IsMultiple ? Plural : Singular);
        }
    }

    /// <summary>
    /// Ng the disabled parameter.
    /// </summary>
    /// <returns></returns>
    public HtmlString NgDisabledParameter()
    {
        // A whitespace-only parameter counts as absent. The value goes into the attribute
        // unencoded, as an Angular expression.
        if (!string.IsNullOrWhiteSpace(DisabledParameter))
        {
            return new HtmlString($"ng-disabled=\"{DisabledParameter}\"");
        }

        return new HtmlString(string.Empty);
    }
}
