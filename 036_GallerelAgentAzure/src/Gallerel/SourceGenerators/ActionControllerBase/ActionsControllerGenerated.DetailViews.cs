using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Azure.Templates.AdditionalParameters;
using Gallerel.Libraries.Agent.Controllers;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;
using System.Diagnostics;
using System.Reflection;
using Microsoft.AspNetCore.Http.Extensions;
using System.Text.Json;

namespace Gallerel.SourceGenerators.ActionControllerBase;

// Auto-generated from SourceGenerator
public abstract partial class ActionsControllerGenerated : ActionsControllerBase
{
    //	Method		:		AzureSubscriptionDetails
    //	Method		:		CertificateDetails
    //	Method		:		ContainerAppEnvironmentDetails
    //	Method		:		ContainerAppDetails
    //	Method		:		CosmosDBContainerDetails
    //	Method		:		CosmosDBScriptDetails
    //	Method		:		CosmosDBDetails
    //	Method		:		DataFactoryPipelineDetails
    //	Method		:		DataFactoryDetails
    //	Method		:		EventGridTopicSubscriptionDetails
    //	Method		:		EventGridTopicDetails
    //	Method		:		EventHubNamespaceDetails
    //	Method		:		EventHubDetails

    #region Controller methods
    //	Method		:		AzureSubscriptionDetails
    //	Description	:		Get details for an Azure Subscription.
    //	Parameters	:		resourceName - Resource Identifier (Name of Azure Subscription) - (e.g. Subscription Name, Certificate Thumbprint or AM.Test.App/write)
    //								:		applicationName - (Optional) Application Logical Name is the (ApplicationGroup) that holds resources includes Monitor Agents. ?applicationName={applicationName}
    private async Task<ActionResult<ApiCollectionDto>> AzureSubscriptionDetails(string resourceName,
                                                                                  string applicationName)
    {
        // Declared as object so the view model of any shape can go straight into ItemDto.Data;
        // each Details method follows this same shape, differing only in the view-model call and
        // the template keys.
        object itemToGenerateTemplateFor;

        // Only the data lookup sits inside the try; a failure while building the collection below,
        // such as in GetTemplates or reading the display URL, is not turned into the 500 response
        // here.
        try
        {
            itemToGenerateTemplateFor =
                await GetAzureSubscriptionDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception exception)
        {
            // Any exception from the view-model call, including one from unknown or empty
            // resourceName, becomes a 500 whose body is only the exception message; no templates,
            // href or version are returned on this path.
            return StatusCode(StatusCodes.Status500InternalServerError, exception.Message);
        }

        // The flag is a literal false here, so GetTemplates never receives the linked-resource
        // case from this method; switch it only when the item carries a Select Property to a
        // linked resource that the UI must display.
        var templateRequiredBySelectedItem =
            false; // Set to true if Item has a Select Property to a Linked resource that is required to be displayed in the UI.

        // The collection always holds exactly one item, the requested resource, plus the templates
        // needed to render it.
        var actionCollectionDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [
                    new ItemDto
                    {
                        // The view model is placed as returned, with no null check, so a null
                        // result from the lookup is sent as null Data with a 200 status.
                        Data = itemToGenerateTemplateFor
                    }
                ],
                Template = GetTemplates(
                [
                    "_CommonScripts",
                    "Azure Subscription_Details"
                ], templateRequiredBySelectedItem),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };

        // A successful lookup always yields 200 with this collection, even when applicationName is
        // absent, since the optional name is passed through unchecked.
        return Ok(actionCollectionDto);
    }

    //	Method		:		CertificateDetails
    //	Description	:		Get details for a Certificate.
    //	Parameters	:		resourceName - Resource Identifier (Name of Certificate) - (e.g. Subscription Name, Certificate Thumbprint or AM.Test.App/write)
    //								:		applicationName - (Optional) Application Logical Name is the (ApplicationGroup) that holds resources includes Monitor Agents. ?applicationName={applicationName}
    private async Task<ActionResult<ApiCollectionDto>> CertificateDetails(string resourceName,
                                                                                  string applicationName)
    {
        object itemToGenerateTemplateFor;

        try
        {
            itemToGenerateTemplateFor =
                await GetCertificateDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception exception)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, exception.Message);
        }

        var templateRequiredBySelectedItem =
            false; // Set to true if Item has a Select Property to a Linked resource that is required to be displayed in the UI.

        var actionCollectionDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [
                    new ItemDto
                    {
                        Data = itemToGenerateTemplateFor
                    }
                ],
                Template = GetTemplates(
                [
                    "_CommonScripts",
                    "Certificate_Details"
                ], templateRequiredBySelectedItem),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };

        return Ok(actionCollectionDto);
    }

    //	Method		:		ContainerAppEnvironmentDetails
    //	Description	:		Get details for a Container App Environment.
    //	Parameters	:		resourceName - Resource Identifier (Name of Container App Environment) - (e.g. Subscription Name, Certificate Thumbprint or AM.Test.App/write)
    //								:		applicationName - (Optional) Application Logical Name is the (ApplicationGroup) that holds resources includes Monitor Agents. ?applicationName={applicationName}
    private async Task<ActionResult<ApiCollectionDto>> ContainerAppEnvironmentDetails(string resourceName,
                                                                                  string applicationName)
    {
        object itemToGenerateTemplateFor;

        try
        {
            itemToGenerateTemplateFor =
                await GetContainerAppEnvironmentDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception exception)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, exception.Message);
        }

        var templateRequiredBySelectedItem =
            false; // Set to true if Item has a Select Property to a Linked resource that is required to be displayed in the UI.

        var actionCollectionDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [
                    new ItemDto
                    {
                        Data = itemToGenerateTemplateFor
                    }
                ],
                Template = GetTemplates(
                [
                    "_CommonScripts",
                    "Container App - Environment_Details"
                ], templateRequiredBySelectedItem),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };

        return Ok(actionCollectionDto);
    }

    //	Method		:		ContainerAppDetails
    //	Description	:		Get details for a Container App.
    //	Parameters	:		resourceName - Resource Identifier (Name of Container App) - (e.g. Subscription Name, Certificate Thumbprint or AM.Test.App/write)
    //								:		applicationName - (Optional) Application Logical Name is the (ApplicationGroup) that holds resources includes Monitor Agents. ?applicationName={applicationName}
    private async Task<ActionResult<ApiCollectionDto>> ContainerAppDetails(string resourceName,
                                                                                  string applicationName)
    {
        object itemToGenerateTemplateFor;

        try
        {
            itemToGenerateTemplateFor =
                await GetContainerAppDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception exception)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, exception.Message);
        }

        var templateRequiredBySelectedItem =
            false; // Set to true if Item has a Select Property to a Linked resource that is required to be displayed in the UI.

        var actionCollectionDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [
                    new ItemDto
                    {
                        Data = itemToGenerateTemplateFor
                    }
                ],
                Template = GetTemplates(
                [
                    "_CommonScripts",
                    "Container App_Details"
                ], templateRequiredBySelectedItem),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };

        return Ok(actionCollectionDto);
    }

    //	Method		:		CosmosDBContainerDetails
    //	Description	:		Get details for a Cosmos DB Container.
    //	Parameters	:		resourceName - Resource Identifier (Name of Cosmos DB Container) - (e.g. Subscription Name, Certificate Thumbprint or AM.Test.App/write)
    //								:		applicationName - (Optional) Application Logical Name is the (ApplicationGroup) that holds resources includes Monitor Agents. ?applicationName={applicationName}
    private async Task<ActionResult<ApiCollectionDto>> CosmosDBContainerDetails(string resourceName,
                                                                                  string applicationName,
                                                                                  [AsParameters] Gallerel.Agent.Azure.Templates.AdditionalParameters.CosmosContainerDetailsPaginationParameters cosmoscontainerdetailspaginationparameters)
    {
        // The Cosmos DB Container view is the only one with a third argument: pagination values
        // bound by [AsParameters] from the request and forwarded unchanged to the view-model call,
        // so adding or renaming properties on that type changes which query values this action
        // accepts.
        object itemToGenerateTemplateFor;

        try
        {
            itemToGenerateTemplateFor =
                await GetCosmosDBContainerDetailsViewModelAsync(resourceName, applicationName, cosmoscontainerdetailspaginationparameters);
        }
        catch (Exception exception)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, exception.Message);
        }

        var templateRequiredBySelectedItem =
            false; // Set to true if Item has a Select Property to a Linked resource that is required to be displayed in the UI.

        var actionCollectionDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [
                    new ItemDto
                    {
                        Data = itemToGenerateTemplateFor
                    }
                ],
                Template = GetTemplates(
                [
                    "_CommonScripts",
                    "Cosmos DB - Container_Details"
                ], templateRequiredBySelectedItem),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };

        return Ok(actionCollectionDto);
    }

    //	Method		:		CosmosDBScriptDetails
    //	Description	:		Get details for a Cosmos DB Script.
    //	Parameters	:		resourceName - Resource Identifier (Name of Cosmos DB Script) - (e.g. Subscription Name, Certificate Thumbprint or AM.Test.App/write)
    //								:		applicationName - (Optional) Application Logical Name is the (ApplicationGroup) that holds resources includes Monitor Agents. ?applicationName={applicationName}
    private async Task<ActionResult<ApiCollectionDto>> CosmosDBScriptDetails(string resourceName,
                                                                                  string applicationName)
    {
        object itemToGenerateTemplateFor;

        try
        {
            itemToGenerateTemplateFor =
                await GetCosmosDBScriptDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception exception)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, exception.Message);
        }

        var templateRequiredBySelectedItem =
            false; // Set to true if Item has a Select Property to a Linked resource that is required to be displayed in the UI.

        var actionCollectionDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [
                    new ItemDto
                    {
                        Data = itemToGenerateTemplateFor
                    }
                ],
                Template = GetTemplates(
                [
                    "_CommonScripts",
                    "Cosmos DB - Script_Details"
                ], templateRequiredBySelectedItem),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };

        return Ok(actionCollectionDto);
    }

    //	Method		:		CosmosDBDetails
    //	Description	:		Get details for a Cosmos DB account.
    //	Parameters	:		resourceName - Resource Identifier (Name of Cosmos DB account) - (e.g. Subscription Name, Certificate Thumbprint or AM.Test.App/write)
    //								:		applicationName - (Optional) Application Logical Name is the (ApplicationGroup) that holds resources includes Monitor Agents. ?applicationName={applicationName}
    private async Task<ActionResult<ApiCollectionDto>> CosmosDBDetails(string resourceName,
                                                                                  string applicationName)
    {
        object itemToGenerateTemplateFor;

        try
        {
            itemToGenerateTemplateFor =
                await GetCosmosDBDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception exception)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, exception.Message);
        }

        var templateRequiredBySelectedItem =
            false; // Set to true if Item has a Select Property to a Linked resource that is required to be displayed in the UI.

        var actionCollectionDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [
                    new ItemDto
                    {
                        Data = itemToGenerateTemplateFor
                    }
                ],
                Template = GetTemplates(
                [
                    "_CommonScripts",
                    "Cosmos DB_Details"
                ], templateRequiredBySelectedItem),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };

        return Ok(actionCollectionDto);
    }

    //	Method		:		DataFactoryPipelineDetails
    //	Description	:		Get details for a Data Factory Pipeline.
    //	Parameters	:		resourceName - Resource Identifier (Name of Data Factory Pipeline) - (e.g. Subscription Name, Certificate Thumbprint or AM.Test.App/write)
    //								:		applicationName - (Optional) Application Logical Name is the (ApplicationGroup) that holds resources includes Monitor Agents. ?applicationName={applicationName}
    private async Task<ActionResult<ApiCollectionDto>> DataFactoryPipelineDetails(string resourceName,
                                                                                  string applicationName)
    {
        object itemToGenerateTemplateFor;

        try
        {
            itemToGenerateTemplateFor =
                await GetDataFactoryPipelineDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception exception)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, exception.Message);
        }

        var templateRequiredBySelectedItem =
            false; // Set to true if Item has a Select Property to a Linked resource that is required to be displayed in the UI.

        var actionCollectionDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [
                    new ItemDto
                    {
                        // Data Factory Pipeline is the only view whose templates are all keyed
                        // with a leading '#' apart from _CommonScripts, and it lists five of them
                        // where most views list one; GetTemplates receives them in exactly this
                        // order, so scripts come before header, details and footer.
                        Data = itemToGenerateTemplateFor
                    }
                ],
                Template = GetTemplates(
                [
                    "_CommonScripts",
                    "#DataFactoryScripts",
                    "#DataFactoryHeader",
                    "#DataFactoryPipelineHeader",
                    "#DataFactoryPipelineDetails",
                    "#DataFactoryPipelineFooter"
    ], templateRequiredBySelectedItem),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };

        return Ok(actionCollectionDto);
    }

    //	Method		:		DataFactoryDetails
    //	Description	:		Get details for a Data Factory.
    //	Parameters	:		resourceName - Resource Identifier (Name of Data Factory) - (e.g. Subscription Name, Certificate Thumbprint or AM.Test.App/write)
    //								:		applicationName - (Optional) Application Logical Name is the (ApplicationGroup) that holds resources includes Monitor Agents. ?applicationName={applicationName}
    private async Task<ActionResult<ApiCollectionDto>> DataFactoryDetails(string resourceName,
                                                                                  string applicationName)
    {
        object itemToGenerateTemplateFor;

        try
        {
            itemToGenerateTemplateFor =
                await GetDataFactoryDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception exception)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, exception.Message);
        }

        var templateRequiredBySelectedItem =
            false; // Set to true if Item has a Select Property to a Linked resource that is required to be displayed in the UI.

        var actionCollectionDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [
                    new ItemDto
                    {
                        Data = itemToGenerateTemplateFor
                    }
                ],
                Template = GetTemplates(
                [
                    "_CommonScripts",
                    "#DataFactoryHeader",
                    "#DataFactoryScripts",
                    "Data Factory_Details"
                ], templateRequiredBySelectedItem),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };

        return Ok(actionCollectionDto);
    }

    //	Method		:		EventGridTopicSubscriptionDetails
    //	Description	:		Get details for an Event Grid Topic Subscription.
    //	Parameters	:		resourceName - Resource Identifier (Name of Event Grid Topic Subscription) - (e.g. Subscription Name, Certificate Thumbprint or AM.Test.App/write)
    //								:		applicationName - (Optional) Application Logical Name is the (ApplicationGroup) that holds resources includes Monitor Agents. ?applicationName={applicationName}
    private async Task<ActionResult<ApiCollectionDto>> EventGridTopicSubscriptionDetails(string resourceName,
                                                                                  string applicationName)
    {
        object itemToGenerateTemplateFor;

        try
        {
            itemToGenerateTemplateFor =
                await GetEventGridTopicSubscriptionDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception exception)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, exception.Message);
        }

        var templateRequiredBySelectedItem =
            false; // Set to true if Item has a Select Property to a Linked resource that is required to be displayed in the UI.

        var actionCollectionDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [
                    new ItemDto
                    {
                        Data = itemToGenerateTemplateFor
                    }
                ],
                Template = GetTemplates(
                [
                    "_CommonScripts",
                    "Event Grid Topic Subscription_Details"
                ], templateRequiredBySelectedItem),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };

        return Ok(actionCollectionDto);
    }

    //	Method		:		EventGridTopicDetails
    //	Description	:		Get details for an Event Grid Topic.
    //	Parameters	:		resourceName - Resource Identifier (Name of Event Grid Topic) - (e.g. Subscription Name, Certificate Thumbprint or AM.Test.App/write)
    //								:		applicationName - (Optional) Application Logical Name is the (ApplicationGroup) that holds resources includes Monitor Agents. ?applicationName={applicationName}
    private async Task<ActionResult<ApiCollectionDto>> EventGridTopicDetails(string resourceName,
                                                                                  string applicationName)
    {
        object itemToGenerateTemplateFor;

        try
        {
            itemToGenerateTemplateFor =
                await GetEventGridTopicDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception exception)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, exception.Message);
        }

        var templateRequiredBySelectedItem =
            false; // Set to true if Item has a Select Property to a Linked resource that is required to be displayed in the UI.

        var actionCollectionDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [
                    new ItemDto
                    {
                        Data = itemToGenerateTemplateFor
                    }
                ],
                Template = GetTemplates(
                [
                    "_CommonScripts",
                    "Event Grid Topic_Details"
                ], templateRequiredBySelectedItem),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };

        return Ok(actionCollectionDto);
    }

    //	Method		:		EventHubNamespaceDetails
    //	Description	:		Get details for an Event Hub Namespace.
    //	Parameters	:		resourceName - Resource Identifier (Name of Event Hub Namespace) - (e.g. Subscription Name, Certificate Thumbprint or AM.Test.App/write)
    //								:		applicationName - (Optional) Application Logical Name is the (ApplicationGroup) that holds resources includes Monitor Agents. ?applicationName={applicationName}
    private async Task<ActionResult<ApiCollectionDto>> EventHubNamespaceDetails(string resourceName,
                                                                                  string applicationName)
    {
        object itemToGenerateTemplateFor;

        try
        {
            itemToGenerateTemplateFor =
                await GetEventHubNamespaceDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception exception)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, exception.Message);
        }

        var templateRequiredBySelectedItem =
            false; // Set to true if Item has a Select Property to a Linked resource that is required to be displayed in the UI.

        var actionCollectionDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [
                    new ItemDto
                    {
                        Data = itemToGenerateTemplateFor
                    }
                ],
                Template = GetTemplates(
                [
                    "_CommonScripts",
                    "Event Hub - Namespace_Details"
                ], templateRequiredBySelectedItem),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };

        return Ok(actionCollectionDto);
    }

    //	Method		:		EventHubDetails
    //	Description	:		Get details for an Event Hub.
    //	Parameters	:		resourceName - Resource Identifier (Name of Event Hub) - (e.g. Subscription Name, Certificate Thumbprint or AM.Test.App/write)
    //								:		applicationName - (Optional) Application Logical Name is the (ApplicationGroup) that holds resources includes Monitor Agents. ?applicationName={applicationName}
    private async Task<ActionResult<ApiCollectionDto>> EventHubDetails(string resourceName,
                                                                                  string applicationName)
    {
        object itemToGenerateTemplateFor;

        try
        {
            itemToGenerateTemplateFor =
                await GetEventHubDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception exception)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, exception.Message);
        }

        var templateRequiredBySelectedItem =
            false; // Set to true if Item has a Select Property to a Linked resource that is required to be displayed in the UI.

        var actionCollectionDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [
                    new ItemDto
                    {
                        Data = itemToGenerateTemplateFor
                    }
                ],
                Template = GetTemplates(
                [
                    "_CommonScripts",
                    "Event Hub_Details"
                ], templateRequiredBySelectedItem),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };

        return Ok(actionCollectionDto);
    }
    #endregion


    #region Save Action Methods
    //	Method		:		AzureSubscriptionDetails
    //	Description	:		Save changes for an Azure Subscription.
    protected virtual Task<object> SaveAzureSubscriptionDetailsAsync(ActionPostRequestDto data)
    {
        // Every Save method throws NotImplementedException until a derived class overrides it, so
        // a save reaching the base for any of these resources surfaces as that exception; the
        // message carries the method name through nameof.
        throw new NotImplementedException(nameof(SaveAzureSubscriptionDetailsAsync));
    }


    //	Method		:		CertificateDetails
    //	Description	:		Save changes for a Certificate.
    protected virtual Task<object> SaveCertificateDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveCertificateDetailsAsync));
    }


    //	Method		:		ContainerAppEnvironmentDetails
    //	Description	:		Save changes for a Container App Environment.
    protected virtual Task<object> SaveContainerAppEnvironmentDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveContainerAppEnvironmentDetailsAsync));
    }


    //	Method		:		ContainerAppDetails
    //	Description	:		Save changes for a Container App.
    protected virtual Task<object> SaveContainerAppDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveContainerAppDetailsAsync));
    }


    //	Method		:		CosmosDBContainerDetails
    //	Description	:		Save changes for a Cosmos DB Container.
    protected virtual Task<object> SaveCosmosDBContainerDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveCosmosDBContainerDetailsAsync));
    }


    //	Method		:		CosmosDBScriptDetails
    //	Description	:		Save changes for a Cosmos DB Script.
    protected virtual Task<object> SaveCosmosDBScriptDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveCosmosDBScriptDetailsAsync));
    }


    //	Method		:		CosmosDBDetails
    //	Description	:		Save changes for a Cosmos DB account.
    protected virtual Task<object> SaveCosmosDBDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveCosmosDBDetailsAsync));
    }


    //	Method		:		DataFactoryPipelineDetails
    //	Description	:		Save changes for a Data Factory Pipeline.
    protected virtual Task<object> SaveDataFactoryPipelineDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveDataFactoryPipelineDetailsAsync));
    }


    //	Method		:		DataFactoryDetails
    //	Description	:		Save changes for a Data Factory.
    protected virtual Task<object> SaveDataFactoryDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveDataFactoryDetailsAsync));
    }


    //	Method		:		EventGridTopicSubscriptionDetails
    //	Description	:		Save changes for an Event Grid Topic Subscription.
    protected virtual Task<object> SaveEventGridTopicSubscriptionDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveEventGridTopicSubscriptionDetailsAsync));
    }


    //	Method		:		EventGridTopicDetails
    //	Description	:		Save changes for an Event Grid Topic.
    protected virtual Task<object> SaveEventGridTopicDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveEventGridTopicDetailsAsync));
    }


    //	Method		:		EventHubNamespaceDetails
    //	Description	:		Save changes for an Event Hub Namespace.
    protected virtual Task<object> SaveEventHubNamespaceDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveEventHubNamespaceDetailsAsync));
    }


    //	Method		:		EventHubDetails
    //	Description	:		Save changes for an Event Hub.
    protected virtual Task<object> SaveEventHubDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveEventHubDetailsAsync));
    }
    #endregion
}
