/*
 * Builds the form schemas for two settings screens of the remote configuration, one for App
 * Registrations and one for Certificates. Each private static method creates a fresh tabbed
 * container, adds one tab per group of fields through AddSchemaInContainer, and returns that
 * container as the only item of a List<ISchema>. Every field is bound by a dotted path into the
 * settings, and carries a label, help text, validation attributes, messages and a test id string.
 * The two methods share no state, so they can be called in any order and as often as needed.
 */
using Gallerel.Agent.Azure.Settings.AppRegistrations;
using Gallerel.Agent.Azure.Settings.Certificates;
using Gallerel.Agent.Azure.Settings.Subscriptions;
using Gallerel.Agent.Azure.Settings.Subscriptions.ApiManagement;
using Gallerel.Agent.Azure.Settings.Subscriptions.AppServices;
using Gallerel.Agent.Azure.Settings.Subscriptions.CosmosDB;
using Gallerel.Agent.Azure.Settings.Subscriptions.EventHubs;
using Gallerel.Agent.Azure.Settings.Subscriptions.KeyVault;
using Gallerel.Agent.Azure.Settings.Subscriptions.Queues;
using Gallerel.Agent.Azure.Settings.Subscriptions.ServiceBuses;
using System.Collections.Generic;
using System.Text.Json;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.Subscriptions.LogicApps;
using Gallerel.Agent.Azure.Settings.Subscriptions.Files;
using Gallerel.Agent.Azure.Settings.Subscriptions.Storages;
using Gallerel.Agent.Azure.Settings.Subscriptions.WebTests;
using Gallerel.Agent.Azure.Settings.Subscriptions.ResourceHealth;
using Gallerel.Agent.Azure.Settings.Subscriptions.Sql;
using Gallerel.Agent.Azure.Settings.Subscriptions.Security;
using Gallerel.Agent.Azure.Settings.Subscriptions.AlertRules;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Types;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Azure.Services
{
    public partial class RemoteConfigJsonService : IRemoteConfigJsonService
    {
        /// <summary>
        /// App Registrations
        /// </summary>
        /// <returns></returns>
        private static List<ISchema> SettingsAppRegistrationsUI()
        {
            // Container
            var container = new SchemaContainersWithTestId(ContainerType.Tabs, "Gallerel.Agent.Azure-appregistration-tabs");

            #region Basic

            // The Basic tab holds only the enable switch and a free-text description. The
            // description is passed AttributeRequired with Required = false and an empty
            // MessageRequired, so leaving it blank still passes validation. The help text warns
            // that every tenant entry reads all App Registrations of its tenant, so the switch
            // should be checked on only one entry per Tenant Id. Nothing in this schema enforces
            // that rule across entries.
            container.AddSchemaInContainer(
                            "tabBasic", "<i class=\"far fa-fw fa-gear\"></i> Basic"
                , [
                    new SchemaCheckboxOverrideWithTestId(
                            "AppRegistration.Enabled"
                            , "Enable monitoring of App Registrations"
                            , "When checked, the App Registrations of this tenant are monitored (the tenant itself must be enabled on the General tab). Every tenant entry reads all App Registrations of its tenant, so when several entries use the same Tenant Id, check this on one of them only. An entry with this unchecked can still be selected as the tenant of a subscription"
                            , "Gallerel.Agent.Azure-appregistration-enabled")
                , new SchemaInputAttrMsgsWithTestId(
                    "AppRegistration.Description"
                    , FieldType.textarea
                    , "Description"
                    , "The user-friendly description for this App Registration configuration"
                    , new AttributeRequired() { Required = false }
                    , new MessageRequired() { }
                    , "Gallerel.Agent.Azure-appregistration-description"
                    )
                ]);

            #endregion

            #region Secrets

            // The Secrets tab binds the top-level AppRegistration.WarningLimit and
            // AppRegistration.ErrorLimit, both counted in days before expiry. Each is required and
            // limited to the range 1 to 365 by AttributeRequiredMaxMin, and each has its own
            // required message. The two ranges are checked separately, so this schema accepts a
            // warning value of 10 together with an error value of 30. Any ordering between the two
            // thresholds has to be handled by whatever reads these values.
            container.AddSchemaInContainer(
                "tabSecrets", "<i class=\"far fa-fw fa-user-secret\"></i> Secrets"
                , [
                    new SchemaInputAttrMsgsWithTestId(
                        "AppRegistration.WarningLimit"
                        , FieldType.Number
                        , "Expiry Warning"
                        , "The number of days in advance of the expiry of the app registration to raise the warning alert"
                        , new AttributeRequiredMaxMin() { Max = 365, Min = 1 }
                        , new MessageRequired() { Required = "App Registration Warning limit must be set" }
                        , "Gallerel.Agent.Azure-appregistration-warninglimit"
                        )
                    , new SchemaInputAttrMsgsWithTestId(
                        "AppRegistration.ErrorLimit"
                        , FieldType.Number
                        , "Expiry Error"
                        , "The number of days in advance of the expiry of the app registration to raise the error alert"
                        , new AttributeRequiredMaxMin() { Max = 365, Min = 1 }
                        , new MessageRequired() { Required = "App Registration Error limit must be set" }
                        , "Gallerel.Agent.Azure-appregistration-errorlimit"
                    )
                ]);

            #endregion

            #region Certificates

            // The Certificates tab binds its thresholds under
            // AppRegistration.CertificateThresholds. Keeping them there separates certificates
            // inside an App Registration from the secret limits on the previous tab, even though
            // both use the same 1 to 365 day range. The repeat at the end edits
            // AppRegistration.CertificateThresholds.ExcludeFilters.
            // BuildAppRegistrationCertificateExcludeFiltersAccordion supplies the layout of each
            // row, and a new CertificateExcludeFilter is passed as the item template. According to
            // the help text, a matching filter does not hide a certificate. Instead, among
            // certificates with the same description, only the one with the latest expiry is
            // evaluated.
            container.AddSchemaInContainer(
                "tabCertificates", "<i class=\"far fa-fw fa-file-certificate\"></i> Certificates"
                , [
                    new SchemaInputAttrMsgsWithTestId(
                        "AppRegistration.CertificateThresholds.WarningLimit"
                        , FieldType.Number
                        , "Expiry Warning"
                        , "The number of days in advance of the expiry of certificates within the app registration to raise the warning alert"
                        , new AttributeRequiredMaxMin() { Max = 365, Min = 1 }
                        , new MessageRequired() { Required = "App Registration Certificate Warning limit must be set" }
                        , "Gallerel.Agent.Azure-appregistration-cert-warninglimit"
                        )
                    , new SchemaInputAttrMsgsWithTestId(
                        "AppRegistration.CertificateThresholds.ErrorLimit"
                        , FieldType.Number
                        , "Expiry Error"
                        , "The number of days in advance of the expiry of certificates within the app registration to raise the error alert"
                        , new AttributeRequiredMaxMin() { Max = 365, Min = 1 }
                        , new MessageRequired() { Required = "App Registration Certificate Error limit must be set" }
                        , "Gallerel.Agent.Azure-appregistration-cert-errorlimit"
                    )
                    , new SchemaRepeatWithTestId(
                        "AppRegistration.CertificateThresholds.ExcludeFilters"
                        , "Auto-rotated certificates"
                        , "Certificates whose description matches an enabled RegEx (case-insensitive) are treated as rotated automatically by the platform: of the certificates sharing that description only the one with the latest expiry date is evaluated, the older copies left behind are ignored but stay listed on the App Registration. Secrets, federated credentials and all other certificates are evaluated as before. Example for Copilot Studio: ^CN=service\\.prod\\.powerva\\.microsoft\\.com$"
                        , [
                            BuildAppRegistrationCertificateExcludeFiltersAccordion()
                        ]
                        , new CertificateExcludeFilter()
                        , "Gallerel.Agent.Azure-appregistration-cert-repeat-excludefilters"
                    )
                ]);

            #endregion

            // Container to the List<ISchema> collection.
            var settingsCollection = new List<ISchema>
            {
                container
            };

            // Return the ISchema collection.
            return settingsCollection;
        }

        /// <summary>
        /// Certificates
        /// </summary>
        /// <returns></returns>
        private static List<ISchema> SettingsCertificatesUI()
        {

            // Container
            var container = new SchemaContainersWithTestId(ContainerType.Tabs, "Gallerel.Agent.Azure-certificates-tabs");

            #region General

            // The General tab mirrors the Basic tab of the App Registrations screen: an enable
            // switch for Certificates.Enabled and an optional description whose empty value passes
            // validation. Its arguments are comma-led on each line instead of comma-first, but the
            // call has the same shape as the other tabs.
            container.AddSchemaInContainer(
                "tabGeneral", "<i class=\"far fa-fw fa-gear\"></i> General"
                , [
                    new SchemaCheckboxOverrideWithTestId(
                        "Certificates.Enabled"
                        , "Enable monitoring of Certificates"
                        , "When checked, Monitoring of Azure Certificates is enabled, otherwise it is not."
                        , "Gallerel.Agent.Azure-certificates-enabled")
                    , new SchemaInputAttrMsgsWithTestId(
                        "Certificates.Description",
                        FieldType.textarea,
                        "Description",
                        "The user-friendly description for this Certificate configuration",
                        new AttributeRequired() { Required = false },
                        new MessageRequired() { },
                        "Gallerel.Agent.Azure-certificates-description"
                        )
                ]);

            #endregion

            #region Thresholds

            // The Thresholds tab binds Certificates.WarningLimit and Certificates.ErrorLimit, both
            // in days before expiry. Each is required, limited to 1 to 365, and checked
            // independently of the other, like the App Registration limits. A value of 0 or 366
            // therefore fails validation with the range rule, while an empty field fails with the
            // required message given here.
            container.AddSchemaInContainer(
                "tabThresholds", "<i class=\"far fa-fw fa-square-sliders\"></i> Thresholds"
                , [
                    new SchemaInputAttrMsgsWithTestId(
                        "Certificates.WarningLimit"
                        , FieldType.Number
                        , "Expiry Warning"
                        , "The number of days in advance of the expiry of the certificate to raise the warning alert"
                        , new AttributeRequiredMaxMin() { Max = 365, Min = 1 }
                        , new MessageRequired() { Required = "Certificate Warning limit must be set" }
                        , "Gallerel.Agent.Azure-certificates-warninglimit"
                        )
                    , new SchemaInputAttrMsgsWithTestId(
                        "Certificates.ErrorLimit"
                        , FieldType.Number
                        , "Expiry Error"
                        , "The number of days in advance of the expiry of the certificate to raise the error alert"
                        , new AttributeRequiredMaxMin() { Max = 365, Min = 1 }
                        , new MessageRequired() { Required = "Certificate Error limit must be set" }
                        , "Gallerel.Agent.Azure-certificates-errorlimit"
                    )
                ]);

            #endregion

            #region Exclude Filter

            // An accordion container is built separately, before the repeat, because the repeat
            // below takes it as the layout for each of its rows. It is not added to the tab
            // container directly, so it only ever appears inside the repeat.
            var excludeFilterContainer = new SchemaContainersWithTestId(
                ContainerType.Container_Display_AccordionBox
                , "Gallerel.Agent.Azure-certificates-excludefilters-accordion"
            );
            // Inside a repeated row, the field keys Enabled and Filter are written without a
            // prefix and are bound relative to the current CertificateExcludeFilter item. The
            // header template interpolates the Filter value of the row being shown, using $index
            // for the row and $parent.$index for the enclosing list. A row with an empty filter
            // therefore shows only the "Filter:" prefix in its header. Filter is required, so a
            // row cannot be saved without an expression. The Enabled switch lets a row be kept
            // while its expression is not in use.
            excludeFilterContainer.AddSchemaInContainer(
                                "accordion-excludefilter"
                                , "<span><i class=\"far fa-fw fa-filter\" title=\"Exclude Filter\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].Certificates.ExcludeFilters[$index].Filter}}"
                                , [
                                    new SchemaCheckboxOverrideWithTestId(
                                        "Enabled"
                                        , "Enabled"
                                        , "When checked, this RegEx is in use"
                                        , "Gallerel.Agent.Azure-certificates-excludefilter-enabled"
                                    )
                                    , new SchemaInputAttrMsgsWithTestId(
                                        "Filter"
                                        , FieldType.Text
                                        , "Filter expression"
                                        , "RegEx filter used to match Certificate names (case-insensitive)"
                                        , new AttributeRequired() { Required = true }
                                        , new MessageRequired() { }
                                        , "Gallerel.Agent.Azure-certificates-excludefilter-filter"
                                    )
                                ]
            );

            // The repeat binds Certificates.ExcludeFilters and renders each entry with
            // excludeFilterContainer. A new CertificateExcludeFilter is passed as the item
            // template. Unlike the App Registration filters, a match here excludes the certificate
            // from monitoring altogether. According to the help text, a certificate that was
            // monitored before is removed only after three further cycles, so the change does not
            // take effect at once.
            var excludeFilterRepeat = new SchemaRepeatWithTestId(
                "Certificates.ExcludeFilters",
                "Certificates exclusion filter",
                "Whether the agent should exclude Certificates that have a matching name with RegEx. An excluded certificate is not monitored and, if it was monitored before, is removed after the usual three cycles.",
                [excludeFilterContainer],
                new CertificateExcludeFilter()
                , "Gallerel.Agent.Azure-certificates-repeat-excludefilters"
            );

            // The repeat becomes the only content of the Exclude Filters tab. After this call the
            // tab container is complete and can be wrapped in the returned list.
            container.AddSchemaInContainer(
                "tabExcludeFilters"
                , "<i class=\"far fa-filter\"></i> Exclude Filters"
                , [
                    excludeFilterRepeat
                ]
            );

            #endregion

            // Container to the List<ISchema> collection.
            var settingsCollection = new List<ISchema>
            {
                container
            };

            // Return the ISchema collection.
            return settingsCollection;
        }
    }
}
