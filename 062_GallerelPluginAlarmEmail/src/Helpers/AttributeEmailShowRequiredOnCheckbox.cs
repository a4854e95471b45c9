using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;

namespace Gallerel.Plugin.Alarm.Email.Helpers;

public class AttributeEmailShowRequiredOnCheckbox : IAttribute
{
    /// <summary>
    /// Required and shown on the same condition, and disabled when that condition is false.
    /// </summary>
    public AttributeEmailShowRequiredOnCheckbox(string ngShowExpression)
    {
        ngRequired = "true"; // Means everything is required.
        ngShow = ngShowExpression;
        ngDisabled =
            "!(" + ngShowExpression +
            ")"; // This is an example of how you can make it possible to use more than one other object to control a specific attribute
        pattern =
            EmailFieldValidation.BasicEmailPattern; // Pattern for email (Use class EmailFieldValidation.BasicEmailPattern)
    }

    public string ngRequired { get; set; }
    public string ngShow { get; set; }
    public string ngDisabled { get; set; }
    public string pattern { get; set; }
}
