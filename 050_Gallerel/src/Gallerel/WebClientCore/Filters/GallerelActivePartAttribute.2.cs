/*
 * Stops a controller action before it runs unless the product part given to the attribute is
 * enabled, and sends the request to the error page instead. The part settings are taken from the
 * request's services on every call.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.WebClientCore.DependencyInjection;
using Gallerel.WebClientCore.Helpers;

namespace Gallerel.WebClientCore.Filters
{
	public class GallerelActivePartAttribute : ActionFilterAttribute
	{
		/// <summary>
		/// Each constructor sets at most one of these two fields, and the parameterless one sets
		/// neither.
		/// </summary>
		IntegrationManagerLight? productPartOld;
		GallerelFeatures? productPart;

		public GallerelActivePartAttribute()
		{
		}

		public GallerelActivePartAttribute(IntegrationManagerLight productPart) : this()
		{
			this.productPartOld = productPart;
		}

		public GallerelActivePartAttribute(GallerelFeatures productPart) : this()
		{
			this.productPart = productPart;
		}

		public override void OnActionExecuting(ActionExecutingContext context)
		{
			var activepartsSettings = context.HttpContext.RequestServices.GetRequiredService<DependencyInjectionExtensions.ActivePartsSettings>();

			// && binds tighter than ||, so this redirects when a set part is disabled, and also
			// when no part was set at all.
			if (productPartOld.HasValue && !activepartsSettings.Helper.IsEnabled(productPartOld.Value) ||
				productPart.HasValue && !activepartsSettings.Helper.IsEnabled(productPart.Value) ||
				!productPart.HasValue && !productPartOld.HasValue)
				context.Result = new RedirectResult("/Error/Index?statusCode=426&you=false&webApi=true&title=Upgrade Required&message=You have no access to this page, extend your product license to use this part of Gallerel");
		}
	}
}
