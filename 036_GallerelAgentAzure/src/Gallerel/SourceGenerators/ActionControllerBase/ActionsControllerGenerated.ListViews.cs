/*
 * Each action handler in this part of ActionsControllerGenerated runs the same flow: await a
 * result object, wrap it in an ApiCollectionDto holding exactly one item, and return it with HTTP
 * 200. The list and history handlers (web job history, function keys, blob containers, file
 * shares, queues) get their object from a Get...ViewModelAsync call and also attach templates. The
 * Save handlers get theirs from a protected virtual Save...Async hook, and their responses carry
 * no templates. Each Save...Async hook throws NotImplementedException unless a derived controller
 * overrides it. Any exception thrown while the result is awaited becomes a 500 response whose body
 * is the exception message.
 */
#nullable disable

#pragma warning disable CS1591

namespace Gallerel.SourceGenerators.ActionControllerBase
{
    using System.Net.Mime;
    using System.Collections.Generic;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Http.Extensions;
    using System.Threading.Tasks;
    using Gallerel.Libraries.Agent.Controllers;
    using Gallerel.Libraries.Agent;
    using Gallerel.Libraries.Agent.Dtos;
    using Gallerel.Libraries.Agent.Dtos.Actions;
    using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Agent.Azure.Templates.AdditionalParameters;

    /// <summary>
    /// Controller performing Actions
    /// </summary>
    public abstract partial class ActionsControllerGenerated : ActionsControllerBase
    {
        /// <summary>
        /// Override hook for saving continuous web job history. The base version only throws
        /// NotImplementedException, with the method name as its message, so a derived controller
        /// must override it before anything calls it.
        /// </summary>
        protected virtual Task<object> SaveWebJobContinuousHistoryAsync(ActionPostRequestDto data)
        {
            throw new NotImplementedException("SaveWebJobContinuousHistoryAsync");
        }

        /// <summary>
        /// Builds the triggered web job history response. It awaits the view model, then wraps it
        /// with the "_CommonScripts" and "Web Job - Triggered_History" templates. Because the
        /// handler is private, only code inside the class can call it.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> WebJobTriggeredHistory(string resourceName, string applicationName, WJTPaginationParameters wjtpaginationparameters)
        {
            // Declared before the try so the value is still in scope after it. The catch block
            // returns, so this is always assigned once execution gets past the try.
            object actionViewModel;

            try{
                // The pagination parameters go to the view-model call unchanged. This handler does
                // no paging of its own and does not check their values.
                actionViewModel = await GetWebJobTriggeredHistoryViewModelAsync(resourceName, applicationName, wjtpaginationparameters);
            }	catch (Exception e){
                // Every exception type is caught, so a failure becomes a 500 with e.Message as a
                // plain body. The stack trace and exception type are not part of the response.
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            // Passed as the second argument to GetTemplates. It is always false here, so templates
            // are requested with links not suppressed.
            var suppressLinks = false;

            // The response holds one ItemDto wrapping the view model, plus templates listed
            // "_CommonScripts" first and then the action's own name. Href comes from
            // Request.GetDisplayUrl(), which includes scheme, host, path and query string, so
            // pagination values sent in the query show up there. Version is the file version of
            // the assembly that holds GetType(), which is the runtime type, so a derived
            // controller in another assembly reports its own version. These properties are built
            // outside the try, so an exception here is not turned into a 500 by this method.
            var output = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            // The view model is stored as object, so the serializer writes
                            // whatever its runtime shape is without any conversion here.
                            Data = actionViewModel
                        },
                    },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "Web Job - Triggered_History" },suppressLinks),
                    Href = new Uri(Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            // Ok wraps the collection in a 200 result, and the content type is left to MVC output
            // formatting.
            return Ok(output);
        }

        /// <summary>
        /// Override hook for saving triggered web job history. By default it throws
        /// NotImplementedException with the method name as its message.
        /// </summary>
        protected virtual Task<object> SaveWebJobTriggeredHistoryAsync(ActionPostRequestDto data)
        {
            throw new NotImplementedException("SaveWebJobTriggeredHistoryAsync");
        }

        /// <summary>
        /// Override hook for saving function keys. The default only throws NotImplementedException.
        /// </summary>
        protected virtual Task<object> SaveFunctionManageFunctionKeysAsync(ActionPostRequestDto data)
        {
            throw new NotImplementedException("SaveFunctionManageFunctionKeysAsync");
        }

        /// <summary>
        /// Same flow as WebJobTriggeredHistory, but with no pagination argument. The view model
        /// comes from resource and application names alone, and the templates are "_CommonScripts"
        /// and "Function_ManageFunctionKeys".
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> FunctionManageFunctionKeys(string resourceName, string applicationName)
        {
            object actionViewModel;

            try{
                actionViewModel = await GetFunctionManageFunctionKeysViewModelAsync(resourceName, applicationName);
            }	catch (Exception e){
                // A failure while the keys view model is built becomes a 500 with the exception
                // message.
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            var suppressLinks = false;

            // Same single-item envelope as the other list handlers. Href repeats the request URL,
            // and Version comes from the runtime type's assembly.
            var output = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            Data = actionViewModel
                        },
                    },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "Function_ManageFunctionKeys" },suppressLinks),
                    Href = new Uri(Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(output);
        }

        /// <summary>
        /// Override hook for saving the blob container list. The default throws
        /// NotImplementedException.
        /// </summary>
        protected virtual Task<object> SaveStorageBlobContainerListAsync(ActionPostRequestDto data)
        {
            throw new NotImplementedException("SaveStorageBlobContainerListAsync");
        }

        /// <summary>
        /// Blob container listing takes no paging parameters, so the view model gets only the two
        /// names. Its templates are "_CommonScripts" and "Storage - Blob Container_List".
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> StorageBlobContainerList(string resourceName, string applicationName)
        {
            object actionViewModel;

            try{
                actionViewModel = await GetStorageBlobContainerListViewModelAsync(resourceName, applicationName);
            }	catch (Exception e){
                // Any exception while the container list is loaded becomes a 500 with e.Message as
                // the body.
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            var suppressLinks = false;

            var output = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            Data = actionViewModel
                        },
                    },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "Storage - Blob Container_List" },suppressLinks),
                    Href = new Uri(Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(output);
        }

        /// <summary>
        /// Override hook for saving the file share list. The default throws
        /// NotImplementedException.
        /// </summary>
        protected virtual Task<object> SaveStorageFileShareListAsync(ActionPostRequestDto data)
        {
            throw new NotImplementedException("SaveStorageFileShareListAsync");
        }

        /// <summary>
        /// File share listing passes its pagination parameters straight to the view-model call. The
        /// response uses the "Storage - File Share_List" template after "_CommonScripts".
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> StorageFileShareList(string resourceName, string applicationName, StorageFileSharePaginationParameters storagefilesharepaginationparameters)
        {
            object actionViewModel;

            try{
                actionViewModel = await GetStorageFileShareListViewModelAsync(resourceName, applicationName, storagefilesharepaginationparameters);
            }	catch (Exception e){
                // A failure in the paged file share lookup becomes a 500 with the exception
                // message.
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            var suppressLinks = false;

            var output = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            Data = actionViewModel
                        },
                    },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "Storage - File Share_List" },suppressLinks),
                    Href = new Uri(Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(output);
        }

        /// <summary>
        /// Override hook for saving the queue list. The default throws NotImplementedException.
        /// </summary>
        protected virtual Task<object> SaveStorageQueueListAsync(ActionPostRequestDto data)
        {
            throw new NotImplementedException("SaveStorageQueueListAsync");
        }

        /// <summary>
        /// Queue listing follows the same paged flow as file shares. The templates are
        /// "_CommonScripts" and "Storage - Queue_List".
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> StorageQueueList(string resourceName, string applicationName, StorageQueuePaginationParameters storagequeuepaginationparameters)
        {
            object actionViewModel;

            try{
                actionViewModel = await GetStorageQueueListViewModelAsync(resourceName, applicationName, storagequeuepaginationparameters);
            }	catch (Exception e){
                // A failure while the queue list is loaded becomes a 500 with e.Message.
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            var suppressLinks = false;

            var output = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            Data = actionViewModel
                        },
                    },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "Storage - Queue_List" },suppressLinks),
                    Href = new Uri(Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(output);
        }


        /// <summary>
        /// Save hook for the AI diagnostics action, which SaveAIDiagnostics below calls. If no
        /// derived class overrides it, every call of that handler ends in a 500.
        /// </summary>
        protected virtual Task<object> SaveAIDiagnosticsAsync(ActionPostRequestDto data)
        {
            throw new NotImplementedException("SaveAIDiagnosticsAsync");
        }

        /// <summary>
        /// Save handler. It awaits the virtual hook with the posted data and wraps the returned
        /// object. Unlike the list handlers it sets no Template, so the collection carries only the
        /// item, Href and Version.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> SaveAIDiagnostics(ActionPostRequestDto data)
        {
            object actionViewModel;

            try{
                // If the hook is not overridden, its NotImplementedException is caught below. The
                // client then gets a 500 whose body is the hook's name, "SaveAIDiagnosticsAsync".
                actionViewModel = await SaveAIDiagnosticsAsync(data);
            }	catch (Exception e){
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            // The envelope for a save result is built the same way as for a view model, just
            // without templates.
            var output = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            Data = actionViewModel
                        },
                    },
                    Href = new Uri(Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(output);
        }


        /// <summary>
        /// Save hook for an API Management service API, called by SaveAPIManagementServiceAPI. The
        /// default throws NotImplementedException.
        /// </summary>
        protected virtual Task<object> SaveAPIManagementServiceAPIAsync(ActionPostRequestDto data)
        {
            throw new NotImplementedException("SaveAPIManagementServiceAPIAsync");
        }

        /// <summary>
        /// Same save flow as SaveAIDiagnostics. The posted data goes to the hook unchanged, and its
        /// result is returned as the single item.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> SaveAPIManagementServiceAPI(ActionPostRequestDto data)
        {
            object actionViewModel;

            try{
                // An unoverridden hook surfaces as a 500 whose body is
                // "SaveAPIManagementServiceAPIAsync".
                actionViewModel = await SaveAPIManagementServiceAPIAsync(data);
            }	catch (Exception e){
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            var output = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            Data = actionViewModel
                        },
                    },
                    Href = new Uri(Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(output);
        }


        /// <summary>
        /// Save hook for an API Management service certificate. The default throws
        /// NotImplementedException.
        /// </summary>
        protected virtual Task<object> SaveAPIManagementServiceCertificateAsync(ActionPostRequestDto data)
        {
            throw new NotImplementedException("SaveAPIManagementServiceCertificateAsync");
        }

        /// <summary>
        /// Passes the posted data to the certificate hook and wraps whatever it returns, with no
        /// templates.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> SaveAPIManagementServiceCertificate(ActionPostRequestDto data)
        {
            object actionViewModel;

            try{
                actionViewModel = await SaveAPIManagementServiceCertificateAsync(data);
            }	catch (Exception e){
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            var output = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            Data = actionViewModel
                        },
                    },
                    Href = new Uri(Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(output);
        }


        /// <summary>
        /// Save hook for an API Management service logger. The default throws
        /// NotImplementedException.
        /// </summary>
        protected virtual Task<object> SaveAPIManagementServiceLoggerAsync(ActionPostRequestDto data)
        {
            throw new NotImplementedException("SaveAPIManagementServiceLoggerAsync");
        }

        /// <summary>
        /// Same save flow, routed to the logger hook. A null result is still wrapped as the item's
        /// Data.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> SaveAPIManagementServiceLogger(ActionPostRequestDto data)
        {
            object actionViewModel;

            try{
                actionViewModel = await SaveAPIManagementServiceLoggerAsync(data);
            }	catch (Exception e){
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            var output = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            Data = actionViewModel
                        },
                    },
                    Href = new Uri(Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(output);
        }


        /// <summary>
        /// Save hook for the API Management service itself. The default throws
        /// NotImplementedException.
        /// </summary>
        protected virtual Task<object> SaveAPIManagementServiceAsync(ActionPostRequestDto data)
        {
            throw new NotImplementedException("SaveAPIManagementServiceAsync");
        }

        /// <summary>
        /// Wraps the result of SaveAPIManagementServiceAsync. Exceptions thrown by the hook become
        /// a 500 with their message.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> SaveAPIManagementService(ActionPostRequestDto data)
        {
            object actionViewModel;

            try{
                actionViewModel = await SaveAPIManagementServiceAsync(data);
            }	catch (Exception e){
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            var output = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            Data = actionViewModel
                        },
                    },
                    Href = new Uri(Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(output);
        }


        /// <summary>
        /// Save hook for an app registration. The default throws NotImplementedException.
        /// </summary>
        protected virtual Task<object> SaveAppRegistrationAsync(ActionPostRequestDto data)
        {
            throw new NotImplementedException("SaveAppRegistrationAsync");
        }

        /// <summary>
        /// Passes the posted data to SaveAppRegistrationAsync and returns its result in the usual
        /// template-free envelope.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> SaveAppRegistration(ActionPostRequestDto data)
        {
            object actionViewModel;

            try{
                actionViewModel = await SaveAppRegistrationAsync(data);
            }	catch (Exception e){
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            var output = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            Data = actionViewModel
                        },
                    },
                    Href = new Uri(Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(output);
        }


        /// <summary>
        /// Save hook for Application Insights. The default throws NotImplementedException.
        /// </summary>
        protected virtual Task<object> SaveApplicationInsightsAsync(ActionPostRequestDto data)
        {
            throw new NotImplementedException("SaveApplicationInsightsAsync");
        }

        /// <summary>
        /// Same save flow, routed to SaveApplicationInsightsAsync. Href repeats the request URL.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> SaveApplicationInsights(ActionPostRequestDto data)
        {
            object actionViewModel;

            try{
                actionViewModel = await SaveApplicationInsightsAsync(data);
            }	catch (Exception e){
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            var output = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            Data = actionViewModel
                        },
                    },
                    Href = new Uri(Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(output);
        }


        /// <summary>
        /// Save hook for an Azure subscription. The default throws NotImplementedException.
        /// </summary>
        protected virtual Task<object> SaveAzureSubscriptionAsync(ActionPostRequestDto data)
        {
            throw new NotImplementedException("SaveAzureSubscriptionAsync");
        }

        /// <summary>
        /// Passes the posted data to SaveAzureSubscriptionAsync. A thrown exception becomes a 500;
        /// otherwise the result is returned with 200 in a one-item collection.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> SaveAzureSubscription(ActionPostRequestDto data)
        {
            object actionViewModel;

            try{
                actionViewModel = await SaveAzureSubscriptionAsync(data);
            }	catch (Exception e){
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            var output = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            Data = actionViewModel
                        },
                    },
                    Href = new Uri(Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            // The 200 result is returned only after the hook completes without throwing.
            return Ok(output);
        }


    }
}
