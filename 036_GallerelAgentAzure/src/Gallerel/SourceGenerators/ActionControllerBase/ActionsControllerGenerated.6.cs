/*
 * Serves per-view data and save results for cloud resources as HTTP responses. Each read method
 * awaits a view-model call with the resource and application names, plus a FromQuery-marked
 * pagination object for some views. Each save method awaits an overridable hook with a posted
 * ActionPostRequestDto. Either way the single result becomes the only item of an ApiCollectionDto,
 * which also carries the current request's display URL and the file version of the assembly
 * holding the running controller type; read responses add a template list from GetTemplates. Any
 * exception from the awaited call becomes an HTTP 500 whose body is the exception message.
 */
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;

namespace Gallerel.SourceGenerators.ActionControllerBase;

public abstract partial class ActionsControllerGenerated : Gallerel.Libraries.Agent.Controllers.ActionsControllerBase
{
        /// <summary>
        /// Retrieves a view model for the "Function - Failed Execution History" view.
        /// </summary>
        /// <param name="resourceName">The resource name of the Azure resource.</param>
		/// <param name="applicationName">The application name of the Azure resource.</param>
        /// <returns>A view model for "Function - Failed Execution History".</returns>
        private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> FunctionFailedExecutionHistory(
				string resourceName
				, string applicationName
			)
        {
            // Declared without a value because only the try block assigns it; the catch always
            // returns, so every path that reaches the envelope has it set.
            object viewModel;
            // Only the view-model call is inside this guard. An exception while building the
            // envelope below, from GetTemplates, the Uri constructor or the version lookup, is not
            // turned into a 500 by this method.
            try
            {
                // Passes both names through unchanged and takes no pagination object, unlike
                // FunctionHistory. The call sits inside the try, so an exception thrown before a
                // task is returned is caught the same way as one raised by the awaited task.
                viewModel = await GetFunctionFailedExecutionHistoryViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                // The failure body is the bare exception message with status 500, not an
                // ApiCollectionDto, so a client must check the status code before reading the
                // envelope shape.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            // Constant flag handed to GetTemplates together with the template names; every read
            // method in this class sets it to false.
            var isLegacy = false;

            // Envelope shape: one CollectionDto with exactly one ItemDto, the template list, Href
            // and Version. GetDisplayUrl rebuilds the full request URL including scheme, host,
            // path and query string, so pagination values appear in Href. GetType() returns the
            // runtime type, so the version is read from the assembly file of the derived
            // controller, not necessarily the assembly declaring this class. It is read from disk
            // on every request.
            var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items = new List<Libraries.Agent.Dtos.ApiCollection.ItemDto>
                    {
                        new Libraries.Agent.Dtos.ApiCollection.ItemDto
                        {
                            // Holds the view model as object, so it is serialized by its runtime
                            // type. A null result is stored as-is, because nothing here checks for
                            // it.
                            Data = viewModel
                        }
                    },
                    Template = GetTemplates(["_CommonScripts", "#FunctionHistory", "Function - Failed Execution_History"], isLegacy),
                    Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion,
                }
            };

            // Success returns the envelope with status 200.
            return Ok(data);
        }

        /// <summary>
        /// Saves the data for the "Function - Failed Execution History" view.
        /// </summary>
        /// <param name="data">The data to save.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        protected virtual Task<object> SaveFunctionFailedExecutionHistoryAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // The base hook always throws NotImplementedException with its own name as the
            // message. A derived controller that needs this save has to override it.
            throw new NotImplementedException("SaveFunctionFailedExecutionHistoryAsync");
        }

        /// <summary>
        /// Retrieves a view model for the "Function - Current History" view.
        /// </summary>
        /// <param name="resourceName">The resource name of the Azure resource.</param>
		/// <param name="applicationName">The application name of the Azure resource.</param>
		/// <param name="fhpaginationparameters">Pagination parameters</param>
        /// <returns>A view model for "Function - Current History".</returns>
        private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> FunctionHistory(
				string resourceName
				, string applicationName
				, [FromQuery]Gallerel.Agent.Azure.Templates.AdditionalParameters.FHPaginationParameters fhpaginationparameters
			)
        {
            object viewModel;
            try
            {
                // Forwards the pagination object unchanged, with no null check, range check or
                // default page values applied here. Any limits on page size or position are left
                // to the view-model call.
                viewModel = await GetFunctionHistoryViewModelAsync(resourceName, applicationName, fhpaginationparameters);
            }
            catch (Exception ex)
            {
                // Same failure rule as the other read methods: status 500 with the exception
                // message as the whole body.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            // The flag stays false here, as in every other read method.
            var isLegacy = false;

            var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items = new List<Libraries.Agent.Dtos.ApiCollection.ItemDto>
                    {
                        new Libraries.Agent.Dtos.ApiCollection.ItemDto
                        {
                            // Shares the common entry and "#FunctionHistory" with
                            // FunctionFailedExecutionHistory and differs only in the last template
                            // name. That last name is what tells the two function history views
                            // apart in the response.
                            Data = viewModel
                        }
                    },
                    Template = GetTemplates(["_CommonScripts", "#FunctionHistory", "Function_History"], isLegacy),
                    Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion,
                }
            };

            // Returns status 200 with the single-item envelope.
            return Ok(data);
        }

        /// <summary>
        /// Saves the data for the "Function - Current History" view.
        /// </summary>
        /// <param name="data">The data to save.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        protected virtual Task<object> SaveFunctionHistoryAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // Always throws NotImplementedException naming itself, until a derived controller
            // overrides it.
            throw new NotImplementedException("SaveFunctionHistoryAsync");
        }

        /// <summary>
        /// Retrieves a view model for the "SQL Managed Instance - Current History" view.
        /// </summary>
        /// <param name="resourceName">The resource name of the Azure resource.</param>
		/// <param name="applicationName">The application name of the Azure resource.</param>
        /// <returns>A view model for "SQL Managed Instance - Current History".</returns>
        private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SQLManagedInstanceHistory(
				string resourceName
				, string applicationName
			)
        {
            object viewModel;
            try
            {
                // Like FunctionFailedExecutionHistory, this view takes only the two names and no
                // pagination object.
                viewModel = await GetSQLManagedInstanceHistoryViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                // Status 500 with the exception message is the only failure shape this method
                // produces.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            var isLegacy = false;

            var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items = new List<Libraries.Agent.Dtos.ApiCollection.ItemDto>
                    {
                        new Libraries.Agent.Dtos.ApiCollection.ItemDto
                        {
                            // The template list has two entries, the shared common one and this
                            // view's own name, without the "#FunctionHistory" entry that the
                            // function history views add.
                            Data = viewModel
                        }
                    },
                    Template = GetTemplates(["_CommonScripts", "SQL Managed Instance_History"], isLegacy),
                    Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion,
                }
            };

            // Returns status 200 with the single-item envelope.
            return Ok(data);
        }

        /// <summary>
        /// Saves the data for the "SQL Managed Instance - Current History" view.
        /// </summary>
        /// <param name="data">The data to save.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        protected virtual Task<object> SaveSQLManagedInstanceHistoryAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // Base behavior is to throw NotImplementedException naming the method; an override
            // supplies the save result.
            throw new NotImplementedException("SaveSQLManagedInstanceHistoryAsync");
        }

        /// <summary>
        /// Retrieves a view model for the "Web Job - Continuous History" view.
        /// </summary>
        /// <param name="resourceName">The resource name of the Azure resource.</param>
		/// <param name="applicationName">The application name of the Azure resource.</param>
		/// <param name="wjcpaginationparameters">Pagination parameters</param>
        /// <returns>A view model for "Web Job - Continuous History".</returns>
        private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> WebJobContinuousHistory(
				string resourceName
				, string applicationName
				, [FromQuery]Gallerel.Agent.Azure.Templates.AdditionalParameters.WJCPaginationParameters wjcpaginationparameters
			)
        {
            object viewModel;
            try
            {
                // Forwards the WJCPaginationParameters object exactly as received. Its type is
                // specific to this view, so the triggered-history and storage views cannot share
                // it.
                viewModel = await GetWebJobContinuousHistoryViewModelAsync(resourceName, applicationName, wjcpaginationparameters);
            }
            catch (Exception ex)
            {
                // Failures from the view-model call become status 500 carrying the exception
                // message.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            var isLegacy = false;

            var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items = new List<Libraries.Agent.Dtos.ApiCollection.ItemDto>
                    {
                        new Libraries.Agent.Dtos.ApiCollection.ItemDto
                        {
                            // Two-entry template list: the common scripts entry first, then this
                            // view's own name.
                            Data = viewModel
                        }
                    },
                    Template = GetTemplates(["_CommonScripts", "Web Job - Continuous_History"], isLegacy),
                    Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion,
                }
            };

            // Returns status 200 with the single-item envelope.
            return Ok(data);
        }

        /// <summary>
        /// Saves the data for the "Web Job - Continuous History" view.
        /// </summary>
        /// <param name="data">The data to save.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        protected virtual Task<object> SaveWebJobContinuousHistoryAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // Throws NotImplementedException naming itself unless overridden.
            throw new NotImplementedException("SaveWebJobContinuousHistoryAsync");
        }

        /// <summary>
        /// Retrieves a view model for the "Web Job - Triggered History" view.
        /// </summary>
        /// <param name="resourceName">The resource name of the Azure resource.</param>
		/// <param name="applicationName">The application name of the Azure resource.</param>
		/// <param name="wjtpaginationparameters">Pagination parameters</param>
        /// <returns>A view model for "Web Job - Triggered History".</returns>
        private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> WebJobTriggeredHistory(
				string resourceName
				, string applicationName
				, [FromQuery]Gallerel.Agent.Azure.Templates.AdditionalParameters.WJTPaginationParameters wjtpaginationparameters
			)
        {
            object viewModel;
            try
            {
                // Same shape as WebJobContinuousHistory, but with its own WJTPaginationParameters
                // type, forwarded without checks.
                viewModel = await GetWebJobTriggeredHistoryViewModelAsync(resourceName, applicationName, wjtpaginationparameters);
            }
            catch (Exception ex)
            {
                // Any exception from the view-model call ends the request here with status 500 and
                // the message text.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            var isLegacy = false;

            var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items = new List<Libraries.Agent.Dtos.ApiCollection.ItemDto>
                    {
                        new Libraries.Agent.Dtos.ApiCollection.ItemDto
                        {
                            // Two-entry template list, differing from the continuous view only in
                            // the view-specific name.
                            Data = viewModel
                        }
                    },
                    Template = GetTemplates(["_CommonScripts", "Web Job - Triggered_History"], isLegacy),
                    Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion,
                }
            };

            // Returns status 200 with the single-item envelope.
            return Ok(data);
        }

        /// <summary>
        /// Saves the data for the "Web Job - Triggered History" view.
        /// </summary>
        /// <param name="data">The data to save.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        protected virtual Task<object> SaveWebJobTriggeredHistoryAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // Throws NotImplementedException naming itself unless a derived controller overrides
            // it.
            throw new NotImplementedException("SaveWebJobTriggeredHistoryAsync");
        }

        /// <summary>
        /// Retrieves a view model for the "Function - Manage Function Keys" view.
        /// </summary>
        /// <param name="resourceName">The resource name of the Azure resource.</param>
		/// <param name="applicationName">The application name of the Azure resource.</param>
        /// <returns>A view model for "Function - Manage Function Keys".</returns>
        private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> FunctionManageFunctionKeys(
				string resourceName
				, string applicationName
			)
        {
            object viewModel;
            try
            {
                // Takes only the resource and application names; whatever the view-model call
                // returns is placed in the response without filtering.
                viewModel = await GetFunctionManageFunctionKeysViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                // Status 500 with the exception message on any failure of the lookup.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            var isLegacy = false;

            var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items = new List<Libraries.Agent.Dtos.ApiCollection.ItemDto>
                    {
                        new Libraries.Agent.Dtos.ApiCollection.ItemDto
                        {
                            // The template list has no "#FunctionHistory" entry even though this
                            // is a function view; only the history views include it.
                            Data = viewModel
                        }
                    },
                    Template = GetTemplates(["_CommonScripts", "Function_ManageFunctionKeys"], isLegacy),
                    Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion,
                }
            };

            // Returns status 200 with the single-item envelope.
            return Ok(data);
        }

        /// <summary>
        /// Saves the data for the "Function - Manage Function Keys" view.
        /// </summary>
        /// <param name="data">The data to save.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        protected virtual Task<object> SaveFunctionManageFunctionKeysAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // Throws NotImplementedException naming itself unless overridden.
            throw new NotImplementedException("SaveFunctionManageFunctionKeysAsync");
        }

        /// <summary>
        /// Retrieves a view model for the "Storage - Blob Container List" view.
        /// </summary>
        /// <param name="resourceName">The resource name of the Azure resource.</param>
		/// <param name="applicationName">The application name of the Azure resource.</param>
        /// <returns>A view model for "Storage - Blob Container List".</returns>
        private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> StorageBlobContainerList(
				string resourceName
				, string applicationName
			)
        {
            object viewModel;
            try
            {
                // The only storage read method here without a pagination object; it takes only the
                // two names.
                viewModel = await GetStorageBlobContainerListViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                // A failed lookup yields status 500 with the exception message.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            var isLegacy = false;

            var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items = new List<Libraries.Agent.Dtos.ApiCollection.ItemDto>
                    {
                        new Libraries.Agent.Dtos.ApiCollection.ItemDto
                        {
                            // Two-entry template list, the shared common entry followed by the
                            // blob container view's name.
                            Data = viewModel
                        }
                    },
                    Template = GetTemplates(["_CommonScripts", "Storage - Blob Container_List"], isLegacy),
                    Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion,
                }
            };

            // Returns status 200 with the single-item envelope.
            return Ok(data);
        }

        /// <summary>
        /// Saves the data for the "Storage - Blob Container List" view.
        /// </summary>
        /// <param name="data">The data to save.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        protected virtual Task<object> SaveStorageBlobContainerListAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // Throws NotImplementedException naming itself unless overridden.
            throw new NotImplementedException("SaveStorageBlobContainerListAsync");
        }

        /// <summary>
        /// Retrieves a view model for the "Storage - File Share List" view.
        /// </summary>
        /// <param name="resourceName">The resource name of the Azure resource.</param>
		/// <param name="applicationName">The application name of the Azure resource.</param>
		/// <param name="storagefilesharepaginationparameters">Pagination parameters</param>
        /// <returns>A view model for "Storage - File Share List".</returns>
        private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> StorageFileShareList(
				string resourceName
				, string applicationName
				, [FromQuery]Gallerel.Agent.Azure.Templates.AdditionalParameters.StorageFileSharePaginationParameters storagefilesharepaginationparameters
			)
        {
            object viewModel;
            try
            {
                // Forwards the StorageFileSharePaginationParameters object unchanged; paging
                // limits are not enforced in this method.
                viewModel = await GetStorageFileShareListViewModelAsync(resourceName, applicationName, storagefilesharepaginationparameters);
            }
            catch (Exception ex)
            {
                // Status 500 with the exception message when the lookup fails.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            var isLegacy = false;

            var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items = new List<Libraries.Agent.Dtos.ApiCollection.ItemDto>
                    {
                        new Libraries.Agent.Dtos.ApiCollection.ItemDto
                        {
                            // Two-entry template list: the common entry, then the file share
                            // view's name.
                            Data = viewModel
                        }
                    },
                    Template = GetTemplates(["_CommonScripts", "Storage - File Share_List"], isLegacy),
                    Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion,
                }
            };

            // Returns status 200 with the single-item envelope.
            return Ok(data);
        }

        /// <summary>
        /// Saves the data for the "Storage - File Share List" view.
        /// </summary>
        /// <param name="data">The data to save.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        protected virtual Task<object> SaveStorageFileShareListAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // Throws NotImplementedException naming itself unless overridden.
            throw new NotImplementedException("SaveStorageFileShareListAsync");
        }

        /// <summary>
        /// Retrieves a view model for the "Storage - Queue List" view.
        /// </summary>
        /// <param name="resourceName">The resource name of the Azure resource.</param>
		/// <param name="applicationName">The application name of the Azure resource.</param>
		/// <param name="storagequeuepaginationparameters">Pagination parameters</param>
        /// <returns>A view model for "Storage - Queue List".</returns>
        private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> StorageQueueList(
				string resourceName
				, string applicationName
				, [FromQuery]Gallerel.Agent.Azure.Templates.AdditionalParameters.StorageQueuePaginationParameters storagequeuepaginationparameters
			)
        {
            object viewModel;
            try
            {
                // Forwards the StorageQueuePaginationParameters object as received, following the
                // same pattern as the file share list.
                viewModel = await GetStorageQueueListViewModelAsync(resourceName, applicationName, storagequeuepaginationparameters);
            }
            catch (Exception ex)
            {
                // Status 500 with the exception message on failure.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            var isLegacy = false;

            var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items = new List<Libraries.Agent.Dtos.ApiCollection.ItemDto>
                    {
                        new Libraries.Agent.Dtos.ApiCollection.ItemDto
                        {
                            // Two-entry template list ending with the queue view's name.
                            Data = viewModel
                        }
                    },
                    Template = GetTemplates(["_CommonScripts", "Storage - Queue_List"], isLegacy),
                    Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion,
                }
            };

            // Returns status 200 with the single-item envelope.
            return Ok(data);
        }

        /// <summary>
        /// Saves the data for the "Storage - Queue List" view.
        /// </summary>
        /// <param name="data">The data to save.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        protected virtual Task<object> SaveStorageQueueListAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // Throws NotImplementedException naming itself unless overridden.
            throw new NotImplementedException("SaveStorageQueueListAsync");
        }

        /// <summary>
        /// Write-side wrapper: awaits the overridable SaveAIDiagnosticsAsync with the posted DTO
        /// and returns its result as the only item of the collection envelope. Unlike the read
        /// methods, it sets no Template and passes no resource or application name.
        /// </summary>
        private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveAIDiagnostics(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // Assigned only inside the try; the catch returns, so it is always set once the
            // envelope is built.
            object response;
            try
            {
                // While the hook is not overridden, it throws NotImplementedException, which the
                // catch below turns into status 500 with the message "SaveAIDiagnosticsAsync".
                response = await SaveAIDiagnosticsAsync(data);
            }
            catch (Exception ex)
            {
                // Same failure shape as the read methods: status 500 and the bare exception
                // message.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            // Href uses the GetDisplayUrl extension form and Version uses the null-forgiving
            // operator; the operator only silences the nullable warning and changes nothing at run
            // time. With no Template, a client receives only the data, the URL and the version.
            var structure = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto()
            {
                Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items = new List<Libraries.Agent.Dtos.ApiCollection.ItemDto>
                    {
                        new() { Data = response }
                    },
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
                }
            };

            // Returns status 200 with the hook's result as the single item, even if that result is
            // null.
            return Ok(structure);
        }

        /// <summary>
        /// Override point for the diagnostics save. The returned object becomes the response item's
        /// Data unchanged.
        /// </summary>
        protected virtual Task<object> SaveAIDiagnosticsAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // nameof keeps the message equal to the method name if the method is renamed.
            throw new NotImplementedException(nameof(SaveAIDiagnosticsAsync));
        }
        /// <summary>
        /// Same flow as SaveAIDiagnostics, delegating to SaveAPIManagementServiceAPIAsync and
        /// wrapping its result without a template list.
        /// </summary>
        private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveAPIManagementServiceAPI(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            object response;
            try
            {
                // The posted DTO is forwarded to the hook without inspection or validation.
                response = await SaveAPIManagementServiceAPIAsync(data);
            }
            catch (Exception ex)
            {
                // Any exception from the hook, including the base NotImplementedException, becomes
                // status 500 with its message.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            // Envelope with one item, Href and Version, and no Template.
            var structure = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto()
            {
                Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items = new List<Libraries.Agent.Dtos.ApiCollection.ItemDto>
                    {
                        new() { Data = response }
                    },
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
                }
            };

            // Returns status 200 with the hook's result as the only item.
            return Ok(structure);
        }

        /// <summary>
        /// Override point for this save; the base version always throws.
        /// </summary>
        protected virtual Task<object> SaveAPIManagementServiceAPIAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            throw new NotImplementedException(nameof(SaveAPIManagementServiceAPIAsync));
        }
        /// <summary>
        /// Same wrapper pattern, delegating to SaveAPIManagementServiceCertificateAsync.
        /// </summary>
        private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveAPIManagementServiceCertificate(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            object response;
            try
            {
                // Receives the posted DTO unchanged; any parsing of its contents is left to the
                // override.
                response = await SaveAPIManagementServiceCertificateAsync(data);
            }
            catch (Exception ex)
            {
                // Hook failures end the request with status 500 and the exception message.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            // Single-item envelope with Href and Version only.
            var structure = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto()
            {
                Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items = new List<Libraries.Agent.Dtos.ApiCollection.ItemDto>
                    {
                        new() { Data = response }
                    },
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
                }
            };

            // Returns status 200 with the hook's result.
            return Ok(structure);
        }

        /// <summary>
        /// The base version throws NotImplementedException with its own name, so the save works
        /// only when a derived controller overrides it.
        /// </summary>
        protected virtual Task<object> SaveAPIManagementServiceCertificateAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            throw new NotImplementedException(nameof(SaveAPIManagementServiceCertificateAsync));
        }
        /// <summary>
        /// Same wrapper pattern, delegating to SaveAPIManagementServiceLoggerAsync.
        /// </summary>
        private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveAPIManagementServiceLogger(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            object response;
            try
            {
                // The hook's result is awaited and kept as object, whatever its type.
                response = await SaveAPIManagementServiceLoggerAsync(data);
            }
            catch (Exception ex)
            {
                // Any exception from the hook becomes status 500 with the message as the body.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            // Single-item envelope without a Template, matching the other save wrappers.
            var structure = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto()
            {
                Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items = new List<Libraries.Agent.Dtos.ApiCollection.ItemDto>
                    {
                        new() { Data = response }
                    },
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
                }
            };

            // Returns status 200 with the hook's result as the only item.
            return Ok(structure);
        }

        /// <summary>
        /// Override point for the logger save; the base version always throws
        /// NotImplementedException named after itself.
        /// </summary>
        protected virtual Task<object> SaveAPIManagementServiceLoggerAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            throw new NotImplementedException(nameof(SaveAPIManagementServiceLoggerAsync));
        }
}
