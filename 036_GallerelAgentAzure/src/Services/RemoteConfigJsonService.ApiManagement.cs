/*
 * Builds the form schema for configuring API Management monitoring as a tab container whose fields
 * bind to the APIManagements settings. The schemas are assembled from the inside out. An accordion
 * holding one specific API's name goes into a repeat inside a per-service accordion, and that
 * accordion goes into the Services repeat on the second tab. The General and API Certificate tabs
 * hold the enable checkboxes, the descriptions and the certificate expiry limits. Each call builds
 * new objects and keeps no state, and every element carries its own test id.
 */
using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Services;

    public partial class RemoteConfigJsonService : IRemoteConfigJsonService
    {
        /// <summary>
        /// Static, so it reads no instance state of the service. Callers receive the whole API
        /// Management form as a single top-level schema.
        /// </summary>
        private static List<ISchema> SettingsApiManagementConfigurationUI()
        {
            // This is the innermost level, one accordion panel per entry of
            // SpecificConfigurations. It must exist before the service accordion below, which
            // places it inside its repeat. The title template walks up three repeat indexes:
            // $index picks the API, $parent.$index the service and $parent.$parent.$index the
            // subscription. For example, the second API of the first service in the third
            // subscription reads Subscriptions[2]...Services[0]...SpecificConfigurations[1].Name.
            SchemaContainersWithTestId schemaContainer2 = new(ContainerType.accordion, "Gallerel.Agent.Azure-apimanagement-specificapi-accordion");
            // API

            schemaContainer2.AddSchemaInContainer("accordion-specificapi", "<span><i class=\"far fa-fw fa-code\" title=\"API\"></i></span> API: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].APIManagements.Services[$parent.$index].SpecificConfigurations[$index].Name}}"
                , [
                    new SchemaInputAttrMsgsWithTestId("Name"
                        , FieldType.text
                        , "Name"
                        , "API Name: To ensure accuracy, please copy and paste the API name directly from the 'Resource name' field in the Monitor View. The API name you're looking for is enclosed within parentheses, as seen in the example: Demo Conference API (demo-conference-api)"
                        , new AttributeRequired() { Required = true }
                        , new MessageRequired()
                        , "Gallerel.Agent.Azure-apimanagement-specificapi-name"
                        )]
            );

            // This is the middle level, one accordion panel per service. Its title uses one index
            // fewer than the API title because it sits one repeat higher.
            SchemaContainersWithTestId schemaContainer = new(ContainerType.accordion, "Gallerel.Agent.Azure-apimanagement-services-accordion");

            // Each service panel holds a required Name and a repeat bound to
            // SpecificConfigurations relative to the current service, which renders the API
            // accordion above once per row. The repeat also receives a new
            // ApiManagementSpecificApi, the settings type its rows represent.
            schemaContainer.AddSchemaInContainer(
                "accordion-service"
                , "<span><i class=\"far fa-fw fa-network-wired\" title=\"API Management Service\"></i></span> API Management Service: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].APIManagements.Services[$index].Name}}"
                , [new SchemaInputAttrMsgsWithTestId("Name", FieldType.text, "Name", "Name of the API management service", new AttributeRequired() { Required = true }, new MessageRequired(), "Gallerel.Agent.Azure-apimanagement-service-name")
                    , new SchemaRepeatWithTestId(
                            "SpecificConfigurations"
                            , "APIS"
                            , "The list of specific APIs within the API Management Service"
                            , [
                                schemaContainer2
                            ],
                            new Gallerel.Agent.Azure.Settings.ApiManagement.ApiManagementSpecificApi(), "Gallerel.Agent.Azure-apimanagement-repeat-specificapis")
                 ]
            );

            // This is the top level. Its fields use paths relative to one subscription entry, such
            // as APIManagements.Enabled, rather than the full Subscriptions path used in the
            // accordion titles. On the certificate tab, WarningLimit and ErrorLimit are each
            // required and limited to 1 through 365 days. A WarningLimit of 30 and an ErrorLimit
            // of 7 would raise the warning alert 30 days before expiry and the error alert 7 days
            // before. Each limit is checked only against that range.
            SchemaContainersWithTestId schemaContainerTABs = new(ContainerType.tab, "Gallerel.Agent.Azure-apimanagement-tabs");

            // The General tab pairs the on/off checkbox with a free-text description whose
            // required attribute is set to false, so the description may be left empty.
            schemaContainerTABs.AddSchemaInContainer("tabGeneral", "<i class=\"far fa-fw fa-gear\"></i> General",
            [
            new SchemaCheckboxOverrideWithTestId(
                "APIManagements.Enabled"
                    , "Enable Monitoring of API Management Services"
                    , "When checked, Monitoring of API Management Services for this subscription configuration is enabled, otherwise it is not."
                    , "Gallerel.Agent.Azure-apimanagement-enabled")
                , new SchemaInputAttrMsgsWithTestId("APIManagements.Description"
                    , FieldType.TextArea
                    , "Description"
                    , "User-friendly description for this APIManagementServices configuration"
                    , new AttributeRequired() { Required = false }
                    , new MessageRequired()
                    , "Gallerel.Agent.Azure-apimanagement-description")
            ]);

            // TAB - Services
            schemaContainerTABs.AddSchemaInContainer(
            "tabServices"
            , "<i class=\"far fa-fw fa-gears\"></i> Services",
            [
                new SchemaRepeatWithTestId(
                    "APIManagements.Services"
                    , "Services"
                    , "The list of API Management Services"
                    , [ schemaContainer ],
                    new Gallerel.Agent.Azure.Settings.ApiManagement.ApiManagementService(), "Gallerel.Agent.Azure-apimanagement-repeat-services")
            ]);

            // TAB - API Certificate
            schemaContainerTABs.AddSchemaInContainer("tabCertificate", "<i class=\"far fa-fw fa-file-certificate\"></i> API Certificate",
            [
                    new SchemaCheckboxOverrideWithTestId("APIManagements.Certificates.Enabled", "Enable monitoring of certificates for API Management Services", "When checked, monitoring of certificates for API Management Services is enabled", "Gallerel.Agent.Azure-apimanagement-cert-enabled")
                    , new SchemaInputAttrMsgsWithTestId("APIManagements.Certificates.Description", FieldType.TextArea, "Description", "User-friendly description for this Azure certificate configuration", new AttributeRequired() { Required = false }, new MessageRequired(), "Gallerel.Agent.Azure-apimanagement-cert-description")
                    , new SchemaInputAttrMsgsWithTestId("APIManagements.Certificates.WarningLimit", FieldType.Number, "Expiry Warning", "The number of days in advance of the expiry of the Azure certificate to raise the warning alert", new AttributeRequiredMaxMin() { Max = 365, Min = 1 }, new MessageRequired() { Required = "Azure Certificate Warning limit must be set" }, "Gallerel.Agent.Azure-apimanagement-cert-warninglimit")
                    , new SchemaInputAttrMsgsWithTestId("APIManagements.Certificates.ErrorLimit", FieldType.Number, "Expiry Error", "The number of days in advance of the expiry of the Azure certificate to raise the error alert", new AttributeRequiredMaxMin() { Max = 365, Min = 1 }, new MessageRequired() { Required = "The Azure Certificate Error limit must be set" }, "Gallerel.Agent.Azure-apimanagement-cert-errorlimit")
            ]);

            // Only the tab container is returned, and the two accordions are reachable only
            // through the repeats nested inside it.
            return
            [
                schemaContainerTABs
            ];
        }
    }
