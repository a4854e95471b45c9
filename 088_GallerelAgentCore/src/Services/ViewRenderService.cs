/*
 * Renders a Razor view to an HTML string without a live request by building a bare HttpContext and
 * ActionContext around the application's service provider. A rooted path or the default Views path
 * is tried first, then the engine's name lookup. If both fail, the exception lists the locations
 * searched. The output is buffered in a StringWriter and returned whole.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;

namespace Gallerel.Agent.Core.Services
{
    /// <summary>
    /// Renders an agent's Razor view with a model to HTML, for the templates its actions answer with.
    /// </summary>
    public interface IViewRenderService
    {
        Task<string> RenderToStringAsync(string viewName, object model);
    }

    /// <summary>
    /// Finds the view as ~/Views/{viewName}.cshtml (then by name) with the Razor view engine and
    /// renders it outside of a request.
    /// </summary>
    public class ViewRenderService(IRazorViewEngine viewEngine, ITempDataProvider tempDataProvider, IServiceProvider serviceProvider) : IViewRenderService
    {
        public async Task<string> RenderToStringAsync(string viewName, object model)
        {
            // RequestServices lets the view resolve injected services from the container; the
            // context carries no request data.
            var httpContext = new DefaultHttpContext { RequestServices = serviceProvider };
            var actionContext = new ActionContext(httpContext, new RouteData(), new ActionDescriptor());

            // A name like Edit/Form becomes ~/Views/Edit/Form.cshtml, while a name starting with ~
            // or / is used as given.
            var path = viewName.StartsWith('~') || viewName.StartsWith('/') ? viewName : $"~/Views/{viewName}.cshtml";
            var result = viewEngine.GetView(executingFilePath: null, viewPath: path, isMainPage: true);
            if (!result.Success)
            {
                result = viewEngine.FindView(actionContext, viewName, isMainPage: true);
            }

            if (!result.Success)
            {
                // The locations listed are those of the FindView attempt, the last lookup tried.
                throw new InvalidOperationException($"The view '{viewName}' was not found. Searched: {string.Join(", ", result.SearchedLocations)}");
            }

            await using var writer = new StringWriter();
            var viewData = new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary()) { Model = model };
            var viewContext = new ViewContext(actionContext, result.View, viewData, new TempDataDictionary(httpContext, tempDataProvider), writer, new HtmlHelperOptions());

            await result.View.RenderAsync(viewContext);

            return writer.ToString();
        }
    }
}
