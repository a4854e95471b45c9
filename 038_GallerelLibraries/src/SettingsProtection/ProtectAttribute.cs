namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Marks a property as requiring protection (encryption).
/// Apply this attribute to properties that contain sensitive data that should be encrypted
/// when stored or transmitted.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ProtectAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ProtectAttribute"/> class.
    /// </summary>
    public ProtectAttribute()
    {
    }
}
