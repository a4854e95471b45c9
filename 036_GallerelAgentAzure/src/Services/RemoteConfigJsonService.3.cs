/*
 * Builds the settings form for monitoring API Management services as a tree of schema objects and
 * returns it for the remote configuration service. The containers are created innermost first:
 * each API accordion is built, then placed inside a repeat within each service accordion, and that
 * repeat sits on a tab. The only item in the returned list is the outer tab container. Field names
 * inside accordions are bare, such as "Name", and refer to the repeated item. Field names on the
 * tabs are dotted paths such as "APIManagements.Certificates.WarningLimit", starting from the
 * subscription the form edits.
 */
namespace Gallerel.Agent.Azure.Services;

using System.Text.Json;
using Gallerel.Agent.Azure.Settings.ApiManagement;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

using System.Text.Json.Serialization;

#pragma warning disable S101 // Types should be named in PascalCase

/// <summary>
/// Service for managing configuration schemas for different Azure services.
/// </summary>
public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    /// Creates new schema objects on every call and shares no state, so callers can change the
    /// returned list freely. The result always has exactly one element, the tab container, which
    /// holds the other containers.
    /// </summary>
    private static List<ISchema> SettingsApiManagementConfigurationUI()
    {
        // The API accordion must exist before the service accordion is built, because the service
        // accordion's repeat receives it as an argument. Building the outer containers first would
        // leave them nothing to contain.
        var container7 = new SchemaContainersWithTestId(ContainerType.accordion, "Gallerel.Agent.Azure-apimanagement-specificapi-accordion");
        // The header binds to the name of the current API through three levels of indexes: $index
        // is the API, $parent.$index is the service, and $parent.$parent.$index is the
        // subscription. For example, the third API of the second service in the first subscription
        // resolves to Subscriptions[0].APIManagements.Services[1].SpecificConfigurations[2].Name.
        // If this accordion is nested at a different depth, the number of $parent steps must
        // change to match.
        container7.AddSchemaInContainer("accordion-specificapi", "<span><i class=\"far fa-fw fa-code\" title=\"API\"></i></span> API: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].APIManagements.Services[$parent.$index].SpecificConfigurations[$index].Name}}",
            [
            new SchemaInputAttrMsgsWithTestId("Name",
                                    FieldType.text,
                                    "Name",
                                    "API Name: To ensure accuracy, please copy and paste the API name directly from the 'Resource name' field in the Monitor View. The API name you're looking for is enclosed within parentheses, as seen in the example: Demo Conference API (demo-conference-api)",
                                    new AttributeRequired() { Required = true },
                                    new MessageRequired(),
                                    "Gallerel.Agent.Azure-apimanagement-specificapi-name")

            ]);

        //------------------
        // Container 'Services'
        //------------------
        var container4 = new SchemaContainersWithTestId(ContainerType.accordion, "Gallerel.Agent.Azure-apimanagement-services-accordion");
        // This header sits one level higher than the API header, so it uses one fewer $parent step
        // to reach the service name. The nested "SpecificConfigurations" repeat gets container7 to
        // render each API and a new ApiManagementSpecificApi instance as its item type. This is
        // how a list of APIs ends up inside each service entry.
        container4.AddSchemaInContainer("accordion-service", "<span><i class=\"far fa-fw fa-network-wired\" title=\"API Management Service\"></i></span> API Management Service: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].APIManagements.Services[$index].Name}}",
            [
            new SchemaInputAttrMsgsWithTestId("Name",
                                    FieldType.text,
                                    "Name",
                                    "Name of the API management service",
                                    new AttributeRequired() { Required = true },
                                    new MessageRequired(),
                                    "Gallerel.Agent.Azure-apimanagement-service-name"),

            //List of APIS Container
            new SchemaRepeatWithTestId("SpecificConfigurations",
                                    "APIS",
                                    "The list of specific APIs within the API Management Service",
                                    [
                                    container7
                                    ],
                                    new ApiManagementSpecificApi(),
                                    "Gallerel.Agent.Azure-apimanagement-repeat-specificapis")
            ]);



        //------------------
        // Container 'Tabs'
        //------------------
        var container1 = new SchemaContainersWithTestId(ContainerType.tab, "Gallerel.Agent.Azure-apimanagement-tabs");
        // The General tab holds the on/off switch and an optional description for the whole API
        // Management configuration of a subscription. The description is marked Required = false
        // but still gets a default MessageRequired, matching how the other optional text areas are
        // set up.
        container1.AddSchemaInContainer("tabGeneral", "<i class=\"far fa-fw fa-gear\"></i> General",
        [
            new SchemaCheckboxOverrideWithTestId("APIManagements.Enabled",
                                                   "Enable Monitoring of API Management Services",
                                                   "When checked, Monitoring of API Management Services for this subscription configuration is enabled, otherwise it is not.",
                                                    "Gallerel.Agent.Azure-apimanagement-enabled"),
            new SchemaInputAttrMsgsWithTestId("APIManagements.Description",
                                    FieldType.textarea,
                                    "Description",
                                    "User-friendly description for this APIManagementServices configuration",
                                    new AttributeRequired() { Required = false },
                                    new MessageRequired(),
                                    "Gallerel.Agent.Azure-apimanagement-description"),
        ]);

        // The Services tab is the root of the nested lists: a repeat over APIManagements.Services
        // renders each entry with container4. Container4 in turn repeats container7 for each API,
        // giving subscription, then service, then API.
        container1.AddSchemaInContainer("tabServices", "<i class=\"far fa-fw fa-gears\"></i> Services",
        [
            new SchemaRepeatWithTestId("APIManagements.Services",
                                    "Services",
                                    "The list of API Management Services",
                                    [
                                        container4
                                    ],
                                    new ApiManagementService(),
                                    "Gallerel.Agent.Azure-apimanagement-repeat-services")
        ]);

        // Both expiry thresholds are numbers of days limited to the range 1 to 365, each with its
        // own required message. A value of 0, or anything above 365, falls outside these attribute
        // bounds. The certificate switch and description are separate from the General tab's
        // switch, so certificate monitoring has its own settings.
        container1.AddSchemaInContainer("tabCertificate", "<i class=\"far fa-fw fa-file-certificate\"></i> API Certificate",
        [
            new SchemaCheckboxOverrideWithTestId("APIManagements.Certificates.Enabled",
                                                   "Enable monitoring of certificates for API Management Services",
                                                   "When checked, monitoring of certificates for API Management Services is enabled",
                                                   "Gallerel.Agent.Azure-apimanagement-cert-enabled"),
            new SchemaInputAttrMsgsWithTestId("APIManagements.Certificates.Description",
                                    FieldType.textarea,
                                    "Description",
                                    "User-friendly description for this Azure certificate configuration",
                                    new AttributeRequired() { Required = false },
                                    new MessageRequired(),
                                    "Gallerel.Agent.Azure-apimanagement-cert-description"),
            new SchemaInputAttrMsgsWithTestId("APIManagements.Certificates.WarningLimit",
                                    FieldType.number,
                                    "Expiry Warning",
                                    "The number of days in advance of the expiry of the Azure certificate to raise the warning alert",
                                    new AttributeRequiredMaxMin() { Max = 365, Min = 1 },
                                    new MessageRequired() { Required = "Azure Certificate Warning limit must be set" },
                                    "Gallerel.Agent.Azure-apimanagement-cert-warninglimit"),
            new SchemaInputAttrMsgsWithTestId("APIManagements.Certificates.ErrorLimit",
                                    FieldType.number,
                                    "Expiry Error",
                                    "The number of days in advance of the expiry of the Azure certificate to raise the error alert",
                                    new AttributeRequiredMaxMin() { Max = 365, Min = 1 },
                                    new MessageRequired() { Required = "The Azure Certificate Error limit must be set" },
                                    "Gallerel.Agent.Azure-apimanagement-cert-errorlimit"),
        ]);

        // Add the tabContainer to the final result
        return [container1];
    }

}
