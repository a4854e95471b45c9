/*
 * Action filter that sends the request to an upgrade-required error page unless the licensed
 * features allow the action. It reads the shared features helper from the request services and
 * checks whichever value the constructor set: an older permission value or a feature value. With
 * AnyOf set, any one of several features is enough instead of all of them. Setting the result
 * stops the action from running.
 */
using System;

using Microsoft.AspNetCore.Http;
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
        private IntegrationManagerLight? productPartOld = null;

        private GallerelFeatures? productPart = null;

        public GallerelActivePartAttribute()
        {
        }

        [Obsolete("Please use the 2025 next-gen licensing model and Gallerel.WebClientCore.Helpers.GallerelFeatures type")]
        public GallerelActivePartAttribute(IntegrationManagerLight integrationManagerParts) : this()
        {
            this.productPartOld = integrationManagerParts;
        }

        public GallerelActivePartAttribute(GallerelFeatures integrationManagerParts) : this()
        {
            this.productPart = integrationManagerParts;
        }

        /// <summary>
        /// Exposes only the feature-style value; it stays null when the older-permission
        /// constructor was used.
        /// </summary>
        public GallerelFeatures? Feature 
        {
            get
            {
                return this.productPart;
            }
        }

        public bool AnyOf { get; set; }
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var activePartHelper = context.HttpContext.RequestServices.GetRequiredService<DependencyInjectionExtensions.ActivePartsSettings>();

            // && binds before ||, so there are three separate reasons to redirect. The last one
            // means an attribute built with the parameterless constructor always redirects.
            if (this.productPartOld != null && !activePartHelper.Helper.IsEnabled(this.productPartOld.Value)
                || (this.productPart != null && !this.IsLicensed(activePartHelper.Helper, this.productPart.Value))
                || (this.productPart == null && this.productPartOld == null))
            {
                context.Result = new RedirectResult($"/Error/Index?statusCode={StatusCodes.Status426UpgradeRequired}&you=false&webApi=true&title=Upgrade Required&message=You have no access to this page, extend your product license to use this part of Gallerel");
            }
        }

        /// <summary>
        /// AnyOf chooses between requiring every requested flag and accepting any single-bit one.
        /// </summary>
        private bool IsLicensed(GallerelFeaturesHelper helper, GallerelFeatures features)
        {
            if (!this.AnyOf)
            {
                return helper.IsEnabled(features);
            }
            else
            {
                return helper.IsAnyEnabled(features);
            }
        }
    }
}
