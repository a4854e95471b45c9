namespace Gallerel.Agent.FileFolder.Helpers;

/// <summary>
/// Helpers for effective resource category values.
/// </summary>
public static class ResourceCategoryHelper
{
    /// <summary>
    /// Resolves the category used for a discovered resource.
    /// </summary>
    /// <param name="configuredCategoryId">Optional category configured on the local resource.</param>
    /// <param name="protocolCategoryId">Protocol-specific category from the agent configuration.</param>
    /// <returns>The configured category when the resource has an explicit value; otherwise the protocol category.</returns>
    public static int GetEffectiveCategoryId(int configuredCategoryId, int protocolCategoryId)
    {
        // Zero and negative values mean no local category, so the protocol category applies; a
        // configured 0 can never win.
        if (configuredCategoryId <= 0)
        {
            return protocolCategoryId;
        }

        return configuredCategoryId;
    }
}
