using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.IBM.Settings;

/// <summary>
/// Defines configuration settings for lazy loading behavior
/// </summary>
/// <remarks>UseLazyLoadingSettingsModel is typically used to specify whether UseLazyLoading should be applied in data access
/// operations. This class can help optimize application startup time by controlling when resources or data are
/// loaded, improving performance and resource usage. Setting is protected using your Windows account.</remarks>
[SettingsSection("UseLazyLoading", RootObject = true, Order = 6)]
public class UseLazyLoadingSettingsModel
{
    /// <summary>
    /// Gets or sets a value indicating whether lazy loading is enabled for data binding or resource management.
    /// </summary>
    /// <remarks>When lazy loading is enabled, data or resources are loaded only when they are first
    /// accessed, which can improve performance and reduce memory usage in some scenarios. Setting this value is protected using the current user's Windows account.</remarks>
    public bool UseLazyLoading { get; set; }
}
