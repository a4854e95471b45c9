/*
 * Loads the Razor compiled-item metadata of the web client's assembly and checks that every
 * generated view class is listed in it, along with two known views by their paths.
 */
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Razor.Hosting;

namespace Gallerel.Tests.WebClient;

public class ViewsTests
{
    // The build gives every built view class its [assembly: RazorCompiledItem] from its own metadata.
    [Fact]
    public void EveryBuiltView_IsRegisteredUnderItsPath()
    {
        var assembly = typeof(Gallerel.WebClientCore.Controllers.HomeController).Assembly;
        var items = new RazorCompiledItemLoader().LoadItems(assembly);
        var views = assembly.GetTypes().Where(t => t.Namespace == "AspNetCoreGeneratedDocument" && typeof(RazorPageBase).IsAssignableFrom(t));

        // Except leaves the generated view types that have no compiled item; an empty result means
        // every view is listed.
        Assert.Empty(views.Except(items.Select(i => i.Type)));
        Assert.Contains(items, i => i.Identifier == "/Views/Admin/Index.cshtml" && i.Type.Name == "Views_Admin_Index");
        Assert.Contains(items, i => i.Identifier == "/Views/Shared/Log/FlowSearchFormModals.cshtml");
    }
}
