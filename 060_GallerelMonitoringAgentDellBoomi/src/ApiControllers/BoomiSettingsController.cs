using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Contracts.MonitoringAgent;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Services;
using System.Globalization;

#pragma warning disable 1573

namespace Gallerel.MonitoringAgent.DellBoomi.App.ApiControllers
{
    /// <summary>
    /// Wraps a settings object of type T with the outcome of validating it, so a form can show
    /// whether it passed, how serious any problem is, and a message.
    /// </summary>
    public class BoomiSettingsModelValidation<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoomiSettingsModelValidation&lt;T&gt;"/> class.
        /// </summary>
        public BoomiSettingsModelValidation()
        {
            // Starts at None so an instance nobody has validated reports no severity.
            this.Severity = BoomiSettingsModelValidationSeverity.None;
        }

        /// <summary>Gets or sets the settings.</summary>
        /// <value>The settings.</value>
        public T Settings { get; set; }

        /// <summary>Gets or sets a value indicating whether this instance is valid.</summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid { get; set; }

        /// <summary>Gets or sets the severity.</summary>
        /// <value>The severity.</value>
        public BoomiSettingsModelValidationSeverity Severity { get; set; }

        /// <summary>
        /// Message
        /// </summary>
        public string Message { get; set; }
    }

    public class BoomiStaticValues : Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.IValues
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoomiStaticValues"/> class.
        /// </summary>
        public BoomiStaticValues()
        {
            // Only specific cultures are listed, so neutral ones without a region never appear in
            // the form.
            foreach (var c in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                // Keys are culture names such as "en-US" and values read like "English (United
                // States) (en-US)"; Add throws if a name were listed twice.
                this.CultureInfoList.Add(c.Name, $"{c.NativeName} ({c.Name})");
            }
        }

        /// <summary>
        /// The culture information list
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> CultureInfoList = new System.Collections.Generic.Dictionary<string, string>();
    }

    /// <summary>
    /// Ordered from least to most serious.
    /// </summary>
    public enum BoomiSettingsModelValidationSeverity
    {
        None,
        Warning,
        Error
    }

}
