/// <summary>
/// Auto-generated Controller 
/// </summary>
namespace Gallerel.SourceGenerators.ActionControllerBase
{
	public abstract partial class ActionsControllerGenerated : Gallerel.Libraries.Agent.Controllers.ActionsControllerBase
	{
		/// <summary>
		/// Handles GET on the relative route "function", combined with whatever route prefix the
		/// concrete derived controller carries, since this class is abstract. Both inputs are bound
		/// from request headers, not the query string, so the caller names the item by sending
		/// resource-name and application-name headers.
		/// </summary>
		[Microsoft.AspNetCore.Mvc.HttpGet("function")]
		private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> FunctionDetails([Microsoft.AspNetCore.Mvc.FromHeader(Name = "resource-name")] string resourceName, [Microsoft.AspNetCore.Mvc.FromHeader(Name = "application-name")] string applicationName)
		{
			// Typed as object so a view model of any shape can go into the collection item. It is
			// assigned only inside the try block, and the catch path returns before it is read.
			object data;

			try
			{
				// The lookup is the only step guarded by the try, so if it throws, no response
				// envelope is built at all.
				data = await GetFunctionDetailsViewModelAsync(resourceName, applicationName);
			}
			catch (System.Exception ex)
			{
				// Any exception from the lookup becomes a 500 whose body is only the exception's
				// Message text, without type or stack. Failures after this point, such as building
				// the Href or reading the version, are not caught here.
				return StatusCode(500, ex.Message);
			}

			// Passed as GetTemplates' second argument. Each endpoint in this class sets it to
			// false before the call.
			var dontUseThisCachingModel = false;

			// Wraps the result in a one-item collection envelope. Items holds exactly one entry.
			// Template lists "_CommonScripts" first and then the view-specific template name,
			// passed as written with its spaces. Href echoes the request and Version reports the
			// build.
			var resourceDetailsResponse = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
			{
				Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
				{
					Items =
					[
						new Libraries.Agent.Dtos.ApiCollection.ItemDto
						{
							// The view model is stored as returned, with no conversion, so its
							// serialized form depends on its runtime type rather than on the
							// declared object type.
							Data = data
						}
					],
					Template = GetTemplates(["_CommonScripts", "Function_Details"], dontUseThisCachingModel),
					Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
					Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
				}
			};

			// Reached only when the lookup succeeded, and returns 200 with the envelope. Href is
			// the request's full display URL, including any query string, parsed into a Uri.
			// Version is the file version of the assembly that holds this.GetType(), which is the
			// concrete derived controller, so a subclass in another assembly reports its own
			// version, not this base class's.
			return Ok(resourceDetailsResponse);
		}

		/// <summary>
		/// Save hook paired with FunctionDetails. It takes an ActionPostRequestDto body rather than
		/// the two headers, and until a derived controller overrides it, any call throws
		/// NotImplementedException.
		/// </summary>
		protected virtual System.Threading.Tasks.Task<object> SaveFunctionDetailsAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
		{
			// The message carries the method name, so a failure shows which save override a
			// derived controller has not supplied.
			throw new System.NotImplementedException("SaveFunctionDetailsAsync");
		}

		/// <summary>
		/// Same header-driven flow as FunctionDetails, routed at "keyvault", with the "Key
		/// Vault_Details" template after "_CommonScripts".
		/// </summary>
		[Microsoft.AspNetCore.Mvc.HttpGet("keyvault")]
		private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> KeyVaultDetails([Microsoft.AspNetCore.Mvc.FromHeader(Name = "resource-name")] string resourceName, [Microsoft.AspNetCore.Mvc.FromHeader(Name = "application-name")] string applicationName)
		{
			object data;

			try
			{
				data = await GetKeyVaultDetailsViewModelAsync(resourceName, applicationName);
			}
			catch (System.Exception ex)
			{
				// A failed key vault lookup yields a 500 with the exception message, as in each
				// endpoint here.
				return StatusCode(500, ex.Message);
			}

			var dontUseThisCachingModel = false;

			var resourceDetailsResponse = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
			{
				Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
				{
					Items =
					[
						new Libraries.Agent.Dtos.ApiCollection.ItemDto
						{
							Data = data
						}
					],
					Template = GetTemplates(["_CommonScripts", "Key Vault_Details"], dontUseThisCachingModel),
					Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
					Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
				}
			};

			return Ok(resourceDetailsResponse);
		}

		/// <summary>
		/// Default key vault save hook; it throws until overridden.
		/// </summary>
		protected virtual System.Threading.Tasks.Task<object> SaveKeyVaultDetailsAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
		{
			throw new System.NotImplementedException("SaveKeyVaultDetailsAsync");
		}

		/// <summary>
		/// Resource group view on route "resourcegroup"; the template name "Resource Group_Details"
		/// contains a space that the route does not.
		/// </summary>
		[Microsoft.AspNetCore.Mvc.HttpGet("resourcegroup")]
		private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> ResourceGroupDetails([Microsoft.AspNetCore.Mvc.FromHeader(Name = "resource-name")] string resourceName, [Microsoft.AspNetCore.Mvc.FromHeader(Name = "application-name")] string applicationName)
		{
			object data;

			try
			{
				data = await GetResourceGroupDetailsViewModelAsync(resourceName, applicationName);
			}
			catch (System.Exception ex)
			{
				// Only the view model call is guarded; the envelope is built after the try.
				return StatusCode(500, ex.Message);
			}

			var dontUseThisCachingModel = false;

			var resourceDetailsResponse = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
			{
				Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
				{
					Items =
					[
						new Libraries.Agent.Dtos.ApiCollection.ItemDto
						{
							Data = data
						}
					],
					Template = GetTemplates(["_CommonScripts", "Resource Group_Details"], dontUseThisCachingModel),
					Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
					Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
				}
			};

			return Ok(resourceDetailsResponse);
		}

		/// <summary>
		/// Resource group save hook; it throws NotImplementedException unless a derived controller
		/// overrides it.
		/// </summary>
		protected virtual System.Threading.Tasks.Task<object> SaveResourceGroupDetailsAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
		{
			throw new System.NotImplementedException("SaveResourceGroupDetailsAsync");
		}

		/// <summary>
		/// Storage queue view on route "storagequeue", using the "Storage - Queue_Details"
		/// template.
		/// </summary>
		[Microsoft.AspNetCore.Mvc.HttpGet("storagequeue")]
		private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> StorageQueueDetails([Microsoft.AspNetCore.Mvc.FromHeader(Name = "resource-name")] string resourceName, [Microsoft.AspNetCore.Mvc.FromHeader(Name = "application-name")] string applicationName)
		{
			object data;

			try
			{
				// For example, headers resource-name: orders and application-name: shop reach this
				// call as the strings "orders" and "shop", in that order.
				data = await GetStorageQueueDetailsViewModelAsync(resourceName, applicationName);
			}
			catch (System.Exception ex)
			{
				return StatusCode(500, ex.Message);
			}

			var dontUseThisCachingModel = false;

			var resourceDetailsResponse = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
			{
				Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
				{
					Items =
					[
						new Libraries.Agent.Dtos.ApiCollection.ItemDto
						{
							Data = data
						}
					],
					Template = GetTemplates(["_CommonScripts", "Storage - Queue_Details"], dontUseThisCachingModel),
					Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
					Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
				}
			};

			return Ok(resourceDetailsResponse);
		}

		/// <summary>
		/// Storage queue save hook; it throws until overridden.
		/// </summary>
		protected virtual System.Threading.Tasks.Task<object> SaveStorageQueueDetailsAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
		{
			throw new System.NotImplementedException("SaveStorageQueueDetailsAsync");
		}

		/// <summary>
		/// Storage account view on route "storageaccount" with template "Storage Account_Details".
		/// </summary>
		[Microsoft.AspNetCore.Mvc.HttpGet("storageaccount")]
		private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> StorageAccountDetails([Microsoft.AspNetCore.Mvc.FromHeader(Name = "resource-name")] string resourceName, [Microsoft.AspNetCore.Mvc.FromHeader(Name = "application-name")] string applicationName)
		{
			object data;

			try
			{
				data = await GetStorageAccountDetailsViewModelAsync(resourceName, applicationName);
			}
			catch (System.Exception ex)
			{
				// A failed storage account lookup becomes a 500 with the message as body.
				return StatusCode(500, ex.Message);
			}

			var dontUseThisCachingModel = false;

			var resourceDetailsResponse = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
			{
				Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
				{
					Items =
					[
						new Libraries.Agent.Dtos.ApiCollection.ItemDto
						{
							Data = data
						}
					],
					Template = GetTemplates(["_CommonScripts", "Storage Account_Details"], dontUseThisCachingModel),
					Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
					Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
				}
			};

			return Ok(resourceDetailsResponse);
		}

		/// <summary>
		/// Storage account save hook; it throws until overridden.
		/// </summary>
		protected virtual System.Threading.Tasks.Task<object> SaveStorageAccountDetailsAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
		{
			throw new System.NotImplementedException("SaveStorageAccountDetailsAsync");
		}

		/// <summary>
		/// Continuous web job view on route "webjobcontinuous" with template "Web Job -
		/// Continuous_Details".
		/// </summary>
		[Microsoft.AspNetCore.Mvc.HttpGet("webjobcontinuous")]
		private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> WebJobContinuousDetails([Microsoft.AspNetCore.Mvc.FromHeader(Name = "resource-name")] string resourceName, [Microsoft.AspNetCore.Mvc.FromHeader(Name = "application-name")] string applicationName)
		{
			object data;

			try
			{
				data = await GetWebJobContinuousDetailsViewModelAsync(resourceName, applicationName);
			}
			catch (System.Exception ex)
			{
				return StatusCode(500, ex.Message);
			}

			var dontUseThisCachingModel = false;

			var resourceDetailsResponse = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
			{
				Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
				{
					Items =
					[
						new Libraries.Agent.Dtos.ApiCollection.ItemDto
						{
							Data = data
						}
					],
					Template = GetTemplates(["_CommonScripts", "Web Job - Continuous_Details"], dontUseThisCachingModel),
					Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
					Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
				}
			};

			return Ok(resourceDetailsResponse);
		}

		/// <summary>
		/// Continuous web job save hook; it throws until overridden.
		/// </summary>
		protected virtual System.Threading.Tasks.Task<object> SaveWebJobContinuousDetailsAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
		{
			throw new System.NotImplementedException("SaveWebJobContinuousDetailsAsync");
		}

		/// <summary>
		/// Triggered web job view on route "webjobtriggered" with template "Web Job -
		/// Triggered_Details". It differs from the continuous one only in route, lookup and
		/// template.
		/// </summary>
		[Microsoft.AspNetCore.Mvc.HttpGet("webjobtriggered")]
		private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> WebJobTriggeredDetails([Microsoft.AspNetCore.Mvc.FromHeader(Name = "resource-name")] string resourceName, [Microsoft.AspNetCore.Mvc.FromHeader(Name = "application-name")] string applicationName)
		{
			object data;

			try
			{
				data = await GetWebJobTriggeredDetailsViewModelAsync(resourceName, applicationName);
			}
			catch (System.Exception ex)
			{
				return StatusCode(500, ex.Message);
			}

			var dontUseThisCachingModel = false;

			var resourceDetailsResponse = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
			{
				Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
				{
					Items =
					[
						new Libraries.Agent.Dtos.ApiCollection.ItemDto
						{
							Data = data
						}
					],
					Template = GetTemplates(["_CommonScripts", "Web Job - Triggered_Details"], dontUseThisCachingModel),
					Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
					Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
				}
			};

			return Ok(resourceDetailsResponse);
		}

		/// <summary>
		/// Triggered web job save hook; it throws until overridden.
		/// </summary>
		protected virtual System.Threading.Tasks.Task<object> SaveWebJobTriggeredDetailsAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
		{
			throw new System.NotImplementedException("SaveWebJobTriggeredDetailsAsync");
		}

		/// <summary>
		/// Function app site view on route "websitefunctionapp". Unlike the endpoints above, it
		/// sends three templates, "_CommonScripts", "#WebSiteHeader" and "#WebSiteDetails", with
		/// the leading # passed unchanged.
		/// </summary>
		[Microsoft.AspNetCore.Mvc.HttpGet("websitefunctionapp")]
		private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> WebSiteFunctionAppDetails([Microsoft.AspNetCore.Mvc.FromHeader(Name = "resource-name")] string resourceName, [Microsoft.AspNetCore.Mvc.FromHeader(Name = "application-name")] string applicationName)
		{
			object data;

			try
			{
				// The function app view model is what separates this response from the web app
				// one, because both send the same template list.
				data = await GetWebSiteFunctionAppDetailsViewModelAsync(resourceName, applicationName);
			}
			catch (System.Exception ex)
			{
				return StatusCode(500, ex.Message);
			}

			var dontUseThisCachingModel = false;

			var resourceDetailsResponse = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
			{
				Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
				{
					Items =
					[
						new Libraries.Agent.Dtos.ApiCollection.ItemDto
						{
							Data = data
						}
					],
					Template = GetTemplates(["_CommonScripts", "#WebSiteHeader", "#WebSiteDetails"], dontUseThisCachingModel),
					Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
					Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
				}
			};

			return Ok(resourceDetailsResponse);
		}

		/// <summary>
		/// Function app site save hook; it throws until overridden.
		/// </summary>
		protected virtual System.Threading.Tasks.Task<object> SaveWebSiteFunctionAppDetailsAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
		{
			throw new System.NotImplementedException("SaveWebSiteFunctionAppDetailsAsync");
		}

		/// <summary>
		/// Web app site view on route "websitewebapp". It uses the same three-template list as the
		/// function app view, so a change to those template names affects both endpoints.
		/// </summary>
		[Microsoft.AspNetCore.Mvc.HttpGet("websitewebapp")]
		private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> WebSiteWebAppDetails([Microsoft.AspNetCore.Mvc.FromHeader(Name = "resource-name")] string resourceName, [Microsoft.AspNetCore.Mvc.FromHeader(Name = "application-name")] string applicationName)
		{
			object data;

			try
			{
				data = await GetWebSiteWebAppDetailsViewModelAsync(resourceName, applicationName);
			}
			catch (System.Exception ex)
			{
				return StatusCode(500, ex.Message);
			}

			var dontUseThisCachingModel = false;

			var resourceDetailsResponse = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
			{
				Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
				{
					Items =
					[
						new Libraries.Agent.Dtos.ApiCollection.ItemDto
						{
							Data = data
						}
					],
					Template = GetTemplates(["_CommonScripts", "#WebSiteHeader", "#WebSiteDetails"], dontUseThisCachingModel),
					Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
					Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
				}
			};

			return Ok(resourceDetailsResponse);
		}

		/// <summary>
		/// Web app site save hook; it throws until overridden.
		/// </summary>
		protected virtual System.Threading.Tasks.Task<object> SaveWebSiteWebAppDetailsAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
		{
			throw new System.NotImplementedException("SaveWebSiteWebAppDetailsAsync");
		}

		/// <summary>
		/// Route "apimgmtapi_edit" begins the edit endpoints. They are still GET reads with the
		/// same header-bound flow, and they differ only in returning "_Edit" templates and edit
		/// view models.
		/// </summary>
		[Microsoft.AspNetCore.Mvc.HttpGet("apimgmtapi_edit")]
		private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> APIManagementServiceAPIEdit([Microsoft.AspNetCore.Mvc.FromHeader(Name = "resource-name")] string resourceName, [Microsoft.AspNetCore.Mvc.FromHeader(Name = "application-name")] string applicationName)
		{
			object data;

			try
			{
				// Loads the data for the API management API edit form, using the same two header
				// values as the detail views.
				data = await GetAPIManagementServiceAPIEditViewModelAsync(resourceName, applicationName);
			}
			catch (System.Exception ex)
			{
				return StatusCode(500, ex.Message);
			}

			var dontUseThisCachingModel = false;

			var resourceDetailsResponse = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
			{
				Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
				{
					Items =
					[
						new Libraries.Agent.Dtos.ApiCollection.ItemDto
						{
							Data = data
						}
					],
					Template = GetTemplates(["_CommonScripts", "API Management Service - API_Edit"], dontUseThisCachingModel),
					Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
					Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
				}
			};

			return Ok(resourceDetailsResponse);
		}

		/// <summary>
		/// Save hook paired with the API edit view; it throws NotImplementedException unless
		/// overridden.
		/// </summary>
		protected virtual System.Threading.Tasks.Task<object> SaveAPIManagementServiceAPIEditAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
		{
			throw new System.NotImplementedException("SaveAPIManagementServiceAPIEditAsync");
		}

		/// <summary>
		/// API management certificate edit view on route "apimgmtcertificate_edit" with template
		/// "API Management Service - Certificate_Edit".
		/// </summary>
		[Microsoft.AspNetCore.Mvc.HttpGet("apimgmtcertificate_edit")]
		private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> APIManagementServiceCertificateEdit([Microsoft.AspNetCore.Mvc.FromHeader(Name = "resource-name")] string resourceName, [Microsoft.AspNetCore.Mvc.FromHeader(Name = "application-name")] string applicationName)
		{
			object data;

			try
			{
				data = await GetAPIManagementServiceCertificateEditViewModelAsync(resourceName, applicationName);
			}
			catch (System.Exception ex)
			{
				return StatusCode(500, ex.Message);
			}

			var dontUseThisCachingModel = false;

			var resourceDetailsResponse = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
			{
				Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
				{
					Items =
					[
						new Libraries.Agent.Dtos.ApiCollection.ItemDto
						{
							Data = data
						}
					],
					Template = GetTemplates(["_CommonScripts", "API Management Service - Certificate_Edit"], dontUseThisCachingModel),
					Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
					Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
				}
			};

			return Ok(resourceDetailsResponse);
		}

		/// <summary>
		/// Certificate edit save hook; it throws until overridden.
		/// </summary>
		protected virtual System.Threading.Tasks.Task<object> SaveAPIManagementServiceCertificateEditAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
		{
			throw new System.NotImplementedException("SaveAPIManagementServiceCertificateEditAsync");
		}

		/// <summary>
		/// API management logger edit view on route "apimgmtlogger_edit" with template "API
		/// Management Service - Logger_Edit".
		/// </summary>
		[Microsoft.AspNetCore.Mvc.HttpGet("apimgmtlogger_edit")]
		private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> APIManagementServiceLoggerEdit([Microsoft.AspNetCore.Mvc.FromHeader(Name = "resource-name")] string resourceName, [Microsoft.AspNetCore.Mvc.FromHeader(Name = "application-name")] string applicationName)
		{
			object data;

			try
			{
				data = await GetAPIManagementServiceLoggerEditViewModelAsync(resourceName, applicationName);
			}
			catch (System.Exception ex)
			{
				// A failed logger lookup yields a 500 carrying only the exception message.
				return StatusCode(500, ex.Message);
			}

			var dontUseThisCachingModel = false;

			var resourceDetailsResponse = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
			{
				Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
				{
					Items =
					[
						new Libraries.Agent.Dtos.ApiCollection.ItemDto
						{
							Data = data
						}
					],
					Template = GetTemplates(["_CommonScripts", "API Management Service - Logger_Edit"], dontUseThisCachingModel),
					Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
					Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
				}
			};

			return Ok(resourceDetailsResponse);
		}

		/// <summary>
		/// Logger edit save hook; it throws until overridden.
		/// </summary>
		protected virtual System.Threading.Tasks.Task<object> SaveAPIManagementServiceLoggerEditAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
		{
			throw new System.NotImplementedException("SaveAPIManagementServiceLoggerEditAsync");
		}

		/// <summary>
		/// App registration edit view on route "appregistration_edit" with template "App
		/// Registration_Edit". It is the last of the thirteen header-driven GET endpoints in this
		/// class.
		/// </summary>
		[Microsoft.AspNetCore.Mvc.HttpGet("appregistration_edit")]
		private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> AppRegistrationEdit([Microsoft.AspNetCore.Mvc.FromHeader(Name = "resource-name")] string resourceName, [Microsoft.AspNetCore.Mvc.FromHeader(Name = "application-name")] string applicationName)
		{
			object data;

			try
			{
				data = await GetAppRegistrationEditViewModelAsync(resourceName, applicationName);
			}
			catch (System.Exception ex)
			{
				// As in each endpoint, a lookup failure becomes a 500 with the message text, and
				// no envelope is built.
				return StatusCode(500, ex.Message);
			}

			var dontUseThisCachingModel = false;

			var resourceDetailsResponse = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
			{
				Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
				{
					Items =
					[
						new Libraries.Agent.Dtos.ApiCollection.ItemDto
						{
							Data = data
						}
					],
					Template = GetTemplates(["_CommonScripts", "App Registration_Edit"], dontUseThisCachingModel),
					Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
					Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
				}
			};

			// Returns 200 with the one-item envelope, its Href and the derived assembly's file
			// version.
			return Ok(resourceDetailsResponse);
		}

		/// <summary>
		/// App registration save hook; like each of the thirteen save hooks here, it throws
		/// NotImplementedException until a derived controller overrides it.
		/// </summary>
		protected virtual System.Threading.Tasks.Task<object> SaveAppRegistrationEditAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
		{
			throw new System.NotImplementedException("SaveAppRegistrationEditAsync");
		}


	}
}
