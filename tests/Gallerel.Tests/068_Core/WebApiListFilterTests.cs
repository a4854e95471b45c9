/*
 * Checks how ResourceManager turns query values into list filters without reaching the database:
 * items that are not numbers are dropped, spaces and empty items are trimmed away, an empty string
 * gives null and a null code an empty list.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Tests.Core;

public class WebApiListFilterTests
{
    // The Resources list reads its filters from comma-separated query values; nothing reaches the database here.
    [Fact]
    public void ResourceListFiltersKeepOnlyNumbersAndNoneMeansNoFilter()
    {
        var manager = new ResourceManager("Server=127.0.0.1;Database=GallerelConfig;", "test");

        // "3,x, 5" gives [3, 5]: "x" is dropped and " 5" is trimmed before parsing.
        Assert.Equal([3, 5], manager.GetMonitorAgents(25, 1, "3,x, 5"));
        Assert.Null(manager.GetCategories(""));
        Assert.Equal([MonitorStatusCode.WARNING], manager.GetMonitorStatusCodes((int)MonitorStatusCode.WARNING));
        Assert.Empty(manager.GetMonitorStatusCodes((int?)null));
        Assert.Equal(["Queue A", "Queue B"], manager.GetMonitorStatusCodes(" Queue A,,Queue B "));
    }
}
