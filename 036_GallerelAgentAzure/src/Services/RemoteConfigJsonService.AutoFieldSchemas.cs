/*
 * Builds the settings-form schemas for three monitoring areas: App Registrations, Certificates and
 * Container Apps. Each method creates a tab container, adds tabs made of checkbox, input and
 * repeat schemas, and returns a list that holds only that container. Each field is keyed by a
 * dotted path such as "Certificates.WarningLimit", and each element gets a test id. Exclude-filter
 * repeats take an accordion as their item layout and a new filter object for each repeat. Every
 * call builds new objects, so the methods share no state and can be called in any order.
 */
using Gallerel.Agent.Azure.Settings.Certificates;
using Gallerel.Agent.Azure.Settings.ContainerApp;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Agent.Azure.Services;

public partial class RemoteConfigJsonService: IRemoteConfigJsonService
{
    /// <summary>
    /// Builds three tabs (General, Secrets, Certificates). Secret thresholds and certificate
    /// thresholds use separate paths, so the two can carry different day limits.
    /// </summary>
    private static List<ISchema> SettingsAppRegistrationsUI()
    {
        // The container type decides how the tabs are shown, and the test id is the hook for the
        // whole tab set.
        var tabs = new SchemaContainersWithTestId(ContainerType.tab, "Gallerel.Agent.Azure-appregistration-tabs");

        // Description passes AttributeRequired with Required = false and a default
        // MessageRequired, so it is the optional field on this tab. The Enabled checkbox has no
        // attribute or message arguments.
        tabs.AddSchemaInContainer(
            "tabGeneral",
            "<i class=\"far fa-fw fa-gear\"></i> General",
            [
                new SchemaCheckboxOverrideWithTestId(
                    "AppRegistration.Enabled",
                    "Enable monitoring of App Registration",
                    "When checked, Monitoring of Azure App Registration is enabled, otherwise it is not.",
                    "Gallerel.Agent.Azure-appregistration-enabled"),
                new SchemaInputAttrMsgsWithTestId(
                    "AppRegistration.Description",
                    FieldType.TextArea,
                    "Description",
                    "The user-friendly description for this App Registration configuration",
                    new AttributeRequired { Required = false },
                    new MessageRequired(),
                    "Gallerel.Agent.Azure-appregistration-description")
            ]);

        // Both limits are integers bounded by AttributeRequiredMaxMin to 1–365 days. For example,
        // a warning of 30 and an error of 7 are both accepted, while 0 or 400 fall outside the
        // range. Each limit carries its own required-message text.
        tabs.AddSchemaInContainer(
            "tabSecrets",
            "<i class=\"far fa-fw fa-user-secret\"></i> Secrets",
            [
                new SchemaInputAttrMsgsWithTestId(
                    "AppRegistration.WarningLimit",
                    FieldType.Integer,
                    "Expiry Warning",
                    "The number of days in advance of the expiry of the app registration to raise the warning alert",
                    new AttributeRequiredMaxMin { Max = 365, Min = 1 },
                    new MessageRequired { Required = "App Registration Warning limit must be set" },
                    "Gallerel.Agent.Azure-appregistration-warninglimit"),
                new SchemaInputAttrMsgsWithTestId(
                    "AppRegistration.ErrorLimit",
                    FieldType.Integer,
                    "Expiry Error",
                    "The number of days in advance of the expiry of the app registration to raise the error alert",
                    new AttributeRequiredMaxMin { Max = 365, Min = 1 },
                    new MessageRequired { Required = "App Registration Error limit must be set" },
                    "Gallerel.Agent.Azure-appregistration-errorlimit")
            ]);

        // The certificate limits sit under AppRegistration.CertificateThresholds, with the same
        // 1–365 bounds as the secret limits. The repeat's item layout is the single result of
        // BuildAppRegistrationCertificateExcludeFiltersAccordion. A new CertificateExcludeFilter
        // is passed with it, which is the same filter type the Certificates section uses.
        tabs.AddSchemaInContainer(
            "tabCertificates",
            "<i class=\"far fa-fw fa-file-certificate\"></i> Certificates",
            [
                new SchemaInputAttrMsgsWithTestId(
                    "AppRegistration.CertificateThresholds.WarningLimit",
                    FieldType.Integer,
                    "Expiry Warning",
                    "The number of days in advance of the expiry of certificates within the app registration to raise the warning alert",
                    new AttributeRequiredMaxMin { Max = 365, Min = 1 },
                    new MessageRequired { Required = "App Registration Certificate Warning limit must be set" },
                    "Gallerel.Agent.Azure-appregistration-cert-warninglimit"),
                new SchemaInputAttrMsgsWithTestId(
                    "AppRegistration.CertificateThresholds.ErrorLimit",
                    FieldType.Integer,
                    "Expiry Error",
                    "The number of days in advance of the expiry of certificates within the app registration to raise the error alert",
                    new AttributeRequiredMaxMin { Max = 365, Min = 1 },
                    new MessageRequired { Required = "App Registration Certificate Error limit must be set" },
                    "Gallerel.Agent.Azure-appregistration-cert-errorlimit"),
                new SchemaRepeatWithTestId(
                    "AppRegistration.CertificateThresholds.ExcludeFilters",
                    "Auto-rotated certificates",
                    "Certificates whose description matches an enabled RegEx (case-insensitive) are treated as rotated automatically by the platform: of the certificates sharing that description only the one with the latest expiry date is evaluated, the older copies left behind are ignored but stay listed on the App Registration. Secrets, federated credentials and all other certificates are evaluated as before. Example for Copilot Studio: ^CN=service\\.prod\\.powerva\\.microsoft\\.com$",
                    [
                        BuildAppRegistrationCertificateExcludeFiltersAccordion()
                    ],
                    new CertificateExcludeFilter(),
                    "Gallerel.Agent.Azure-appregistration-cert-repeat-excludefilters")
            ]);

        // The caller receives a one-element list, so every field on the form is reached through
        // this tab container.
        return [tabs];
    }

    /// <summary>
    /// Builds the Certificates form from a General tab, a Thresholds tab and an Exclude Filters
    /// tab. The filter accordion is built inline here, between the second and third tabs.
    /// </summary>
    private static List<ISchema> SettingsCertificatesUI()
    {
        // The test id prefix here is "certificates", so this form's ids differ from those of the
        // App Registration form.
        var tabs = new SchemaContainersWithTestId(ContainerType.tab, "Gallerel.Agent.Azure-certificates-tabs");

        tabs.AddSchemaInContainer(
            "tabGeneral",
            "<i class=\"far fa-fw fa-gear\"></i> General",
            [
                new SchemaCheckboxOverrideWithTestId(
                    "Certificates.Enabled",
                    "Enable monitoring of Certificates",
                    "When checked, Monitoring of Azure Certificates is enabled, otherwise it is not.",
                    "Gallerel.Agent.Azure-certificates-enabled"),
                new SchemaInputAttrMsgsWithTestId(
                    "Certificates.Description",
                    FieldType.TextArea,
                    "Description",
                    "The user-friendly description for this Certificate configuration",
                    new AttributeRequired { Required = false },
                    new MessageRequired(),
                    "Gallerel.Agent.Azure-certificates-description")
            ]);

        // These limits use the same 1–365 day bounds as the App Registration limits, but sit at
        // the top level of the Certificates path.
        tabs.AddSchemaInContainer(
            "tabThresholds",
            "<i class=\"far fa-fw fa-square-sliders\"></i> Thresholds",
            [
                new SchemaInputAttrMsgsWithTestId(
                    "Certificates.WarningLimit",
                    FieldType.Integer,
                    "Expiry Warning",
                    "The number of days in advance of the expiry of the certificate to raise the warning alert",
                    new AttributeRequiredMaxMin { Max = 365, Min = 1 },
                    new MessageRequired { Required = "Certificate Warning limit must be set" },
                    "Gallerel.Agent.Azure-certificates-warninglimit"),
                new SchemaInputAttrMsgsWithTestId(
                    "Certificates.ErrorLimit",
                    FieldType.Integer,
                    "Expiry Error",
                    "The number of days in advance of the expiry of the certificate to raise the error alert",
                    new AttributeRequiredMaxMin { Max = 365, Min = 1 },
                    new MessageRequired { Required = "Certificate Error limit must be set" },
                    "Gallerel.Agent.Azure-certificates-errorlimit")
            ]);

        // The accordion must exist before the repeat that takes it as its item layout is created
        // further down. It is one object, placed once into the item list of that repeat.
        var accordion = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-certificates-excludefilters-accordion");
        // The header template shows each entry's Filter value. $parent.$index selects the
        // subscription and $index selects the filter. For example, the second filter of the first
        // subscription resolves to Subscriptions[0].Certificates.ExcludeFilters[1].Filter. The
        // Filter field is marked Required = true, unlike Description, so an entry needs an
        // expression.
        accordion.AddSchemaInContainer(
            "accordion-excludefilter",
            "<span><i class=\"far fa-fw fa-filter\" title=\"Exclude Filter\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].Certificates.ExcludeFilters[$index].Filter}}",
            [
                new SchemaCheckboxOverrideWithTestId(
                    "Enabled",
                    "Enabled",
                    "When checked, this RegEx is in use",
                    "Gallerel.Agent.Azure-certificates-excludefilter-enabled"),
                new SchemaInputAttrMsgsWithTestId(
                    "Filter",
                    FieldType.Input,
                    "Filter expression",
                    "RegEx filter used to match Certificate names (case-insensitive)",
                    new AttributeRequired { Required = true },
                    new MessageRequired(),
                    "Gallerel.Agent.Azure-certificates-excludefilter-filter")
            ]);

        // Each exclusion entry uses the accordion above as its layout, and a new
        // CertificateExcludeFilter is passed with the repeat. The help text states that excluded
        // certificates stop being monitored and are removed after three cycles.
        tabs.AddSchemaInContainer(
            "tabExcludeFilters",
            "<i class=\"far fa-filter\"></i> Exclude Filters",
            [
                new SchemaRepeatWithTestId(
                    "Certificates.ExcludeFilters",
                    "Certificates exclusion filter",
                    "Whether the agent should exclude Certificates that have a matching name with RegEx. An excluded certificate is not monitored and, if it was monitored before, is removed after the usual three cycles.",
                    [
                        accordion
                    ],
                    new CertificateExcludeFilter(),
                    "Gallerel.Agent.Azure-certificates-repeat-excludefilters")
            ]);

        return [tabs];
    }

    /// <summary>
    /// Builds the Container Apps form. The accordion is created before the tabs here, and the form
    /// has only a General tab and an Exclude Filters tab, with no description field and no
    /// thresholds.
    /// </summary>
    private static List<ISchema> SettingsContainerAppsConfigurationUI()
    {
        // The accordion id uses the "containerapps" prefix, which keeps its test ids apart from
        // those of the certificate filter accordion.
        var accordion = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-containerapps-excludefilters-accordion");

        // The header template follows the same $parent.$index / $index pattern but points at
        // ContainerApps.ExcludeFilters. The Filter help text here does not mention
        // case-insensitivity, unlike the certificate filters.
        accordion.AddSchemaInContainer(
            "accordion-excludefilter",
            "<span><i class=\"far fa-fw fa-filter\" title=\"Exclude Filter\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ContainerApps.ExcludeFilters[$index].Filter}}",
            [
                new SchemaCheckboxOverrideWithTestId(
                    "Enabled",
                    "Enabled",
                    "When checked, this RegEx is in use",
                    "Gallerel.Agent.Azure-containerapps-excludefilter-enabled"),
                new SchemaInputAttrMsgsWithTestId(
                    "Filter",
                    FieldType.Input,
                    "Filter expression",
                    "RegEx filter used to match Container App names",
                    new AttributeRequired { Required = true },
                    new MessageRequired(),
                    "Gallerel.Agent.Azure-containerapps-excludefilter-filter")
            ]);

        // The tab container is created after the accordion it will hold, so the accordion can be
        // passed into the repeat directly.
        var tabs = new SchemaContainersWithTestId(ContainerType.tab, "Gallerel.Agent.Azure-containerapps-tabs");

        // The General tab holds only the Enabled checkbox.
        tabs.AddSchemaInContainer(
            "tabGeneral",
            "<i class=\"far fa-fw fa-gear\"></i> General",
            [
                new SchemaCheckboxOverrideWithTestId(
                    "ContainerApps.Enabled",
                    "Enable monitoring of Container Apps",
                    "When checked, Container Apps are included in the Monitoring",
                    "Gallerel.Agent.Azure-containerapps-enabled")
            ]);

        // The repeat takes ContainerAppExcludeFilter, not the certificate filter type, so new
        // container-app entries use their own model.
        tabs.AddSchemaInContainer(
            "tabExcludeFilters",
            "<i class=\"far fa-filter\"></i> Exclude Filters",
            [
                new SchemaRepeatWithTestId(
                    "ContainerApps.ExcludeFilters",
                    "Container App exclusion filter",
                    "Whether the agent should exclude the Container App(s) that have a matching name with RegEx",
                    [
                        accordion
                    ],
                    new ContainerAppExcludeFilter(),
                    "Gallerel.Agent.Azure-containerapps-repeat-excludefilters")
            ]);

        // As in the other two methods, the form is returned as a list that holds only the tab
        // container.
        return [tabs];
    }
}
