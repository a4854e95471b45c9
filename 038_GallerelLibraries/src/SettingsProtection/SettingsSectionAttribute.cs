using System;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Only one section name per class is allowed; AllowMultiple is false and the attribute is not
/// limited to root or nested use by itself.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class SettingsSectionAttribute : Attribute
{
    /// <summary>
    /// The name of the configuration section in appsettings.json.
    /// </summary>
    public string SectionName { get; }

    /// <summary>
    /// Order of processing (lower numbers processed first).
    /// </summary>
    public int Order { get; set; } = 0;

    /// <summary>
    /// Whether this section should be processed as root object (properties directly on section).
    /// </summary>
    public bool RootObject { get; set; } = false;

    /// <summary>
    /// The section name is stored as given, with no check for null or empty.
    /// </summary>
    public SettingsSectionAttribute(string sectionName)
    {
        SectionName = sectionName;
    }
}
