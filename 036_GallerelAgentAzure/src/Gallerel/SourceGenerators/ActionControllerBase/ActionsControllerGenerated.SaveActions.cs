/*
 * Implements fourteen save actions on the generated actions controller, each as a pair: a private
 * async wrapper that returns an ApiCollectionDto envelope, and a protected virtual hook ending in
 * Async that does the work. A derived controller overrides the hooks it supports. The wrapper
 * awaits the hook and turns any exception into an HTTP 500 carrying only the exception message.
 * Otherwise it wraps the hook's result in a one-item collection stamped with the request URL and
 * the file version of the derived controller's assembly. A hook that is not overridden throws
 * NotImplementedException, so its wrapper answers 500.
 */
namespace Gallerel.SourceGenerators.ActionControllerBase
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading.Tasks;

    using Microsoft.AspNetCore.Http.Extensions;
    using Microsoft.AspNetCore.Mvc;

    using Gallerel.Libraries.Agent.Controllers;
    using Gallerel.Libraries.Agent.Dtos.Actions;
    using Gallerel.Libraries.Agent.Dtos.ApiCollection;

    public abstract partial class ActionsControllerGenerated : ActionsControllerBase
    {
        /// <summary>
        /// Invoke action [SaveCertificate]
        /// </summary>
        async Task<ActionResult<ApiCollectionDto>> SaveCertificate(ActionPostRequestDto data)
        {
            // Declared dynamic so whatever the hook returns, null included, passes into the item's
            // Data without conversion.
            dynamic result;

            try
            {
                // Only this await is inside the try. The hook receives the posted request
                // unchanged, and its result becomes the single item of the envelope.
                result = await SaveCertificateAsync(data);
            }
            catch (Exception ex)
            {
                // Any exception from the hook, including the default NotImplementedException,
                // becomes a 500 whose body is just ex.Message, without the exception type or stack
                // trace. For a hook that is not overridden the message is the hook's name, for
                // example "SaveCertificateAsync".
                return StatusCode(500, ex.Message);
            }

            // Built outside the try, so an exception while reading the display URL or the assembly
            // version leaves this method rather than becoming the 500 above. Href is the full
            // display URL of the current request. Version comes from the assembly that defines
            // this.GetType(), which is the concrete derived controller and not this base class.
            var apiCollection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [new() { Data = result }],
                    Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
                }
            };

            // On success the status is 200 with the envelope, even when the hook returned null;
            // the item is then present with null Data.
            return Ok(apiCollection);
        }

        /// <summary>
        /// Must be overridden in a derived class.
        /// </summary>
        protected virtual Task<dynamic?> SaveCertificateAsync(ActionPostRequestDto data)
        {
            // Default for hooks a derived controller does not override. Because nameof supplies
            // the message, the 500 body the wrapper sends is exactly "SaveCertificateAsync".
            throw new NotImplementedException(nameof(SaveCertificateAsync));
        }
           
        /// <summary>
        /// Invoke action [SaveContainerAppEnvironment]
        /// </summary>
        async Task<ActionResult<ApiCollectionDto>> SaveContainerAppEnvironment(ActionPostRequestDto data)
        {
            dynamic result;

            try
            {
                // Follows the same flow as SaveCertificate: either the hook's exception produces
                // the 500 below, or its result fills the one-item envelope.
                result = await SaveContainerAppEnvironmentAsync(data);
            }
            catch (Exception ex)
            {
                // The body is only the message text. An un-overridden hook therefore yields
                // "SaveContainerAppEnvironmentAsync" as the response body.
                return StatusCode(500, ex.Message);
            }

            var apiCollection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [new() { Data = result }],
                    Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
                }
            };

            return Ok(apiCollection);
        }

        /// <summary>
        /// Must be overridden in a derived class.
        /// </summary>
        protected virtual Task<dynamic?> SaveContainerAppEnvironmentAsync(ActionPostRequestDto data)
        {
            // Unless a derived class overrides this hook, every call to
            // SaveContainerAppEnvironment ends in the 500 branch of its wrapper.
            throw new NotImplementedException(nameof(SaveContainerAppEnvironmentAsync));
        }
           
        /// <summary>
        /// Invoke action [SaveContainerApp]
        /// </summary>
        async Task<ActionResult<ApiCollectionDto>> SaveContainerApp(ActionPostRequestDto data)
        {
            dynamic result;

            try
            {
                // The hook's return value, null included, becomes Data of the envelope's only
                // item; a thrown exception skips envelope construction entirely.
                result = await SaveContainerAppAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            var apiCollection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [new() { Data = result }],
                    Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
                }
            };

            // Returns 200 with Href and Version computed per request, since nothing is cached
            // between calls.
            return Ok(apiCollection);
        }

        /// <summary>
        /// Must be overridden in a derived class.
        /// </summary>
        protected virtual Task<dynamic?> SaveContainerAppAsync(ActionPostRequestDto data)
        {
            // Override this to give SaveContainerApp a result; as written, the wrapper returns 500
            // with this method's name as the body.
            throw new NotImplementedException(nameof(SaveContainerAppAsync));
        }
           
        /// <summary>
        /// Invoke action [SaveCosmosDBContainer]
        /// </summary>
        async Task<ActionResult<ApiCollectionDto>> SaveCosmosDBContainer(ActionPostRequestDto data)
        {
            dynamic result;

            try
            {
                // Awaited inside the try, so both a synchronously thrown exception and a faulted
                // task land in the catch.
                result = await SaveCosmosDBContainerAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            var apiCollection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [new() { Data = result }],
                    Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
                }
            };

            // The envelope always holds exactly one item for this action, whatever shape the
            // hook's result has.
            return Ok(apiCollection);
        }

        /// <summary>
        /// Must be overridden in a derived class.
        /// </summary>
        protected virtual Task<dynamic?> SaveCosmosDBContainerAsync(ActionPostRequestDto data)
        {
            // Base behaviour for SaveCosmosDBContainer: throws, so its wrapper answers 500 with
            // body "SaveCosmosDBContainerAsync".
            throw new NotImplementedException(nameof(SaveCosmosDBContainerAsync));
        }
           
        /// <summary>
        /// Invoke action [SaveCosmosDBScript]
        /// </summary>
        async Task<ActionResult<ApiCollectionDto>> SaveCosmosDBScript(ActionPostRequestDto data)
        {
            dynamic result;

            try
            {
                // SaveCosmosDBScript delegates entirely to its hook; the wrapper adds no
                // validation of data before the call.
                result = await SaveCosmosDBScriptAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            var apiCollection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [new() { Data = result }],
                    Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
                }
            };

            // Version is read from the file on disk at each call, using the location of the
            // derived controller's assembly.
            return Ok(apiCollection);
        }

        /// <summary>
        /// Must be overridden in a derived class.
        /// </summary>
        protected virtual Task<dynamic?> SaveCosmosDBScriptAsync(ActionPostRequestDto data)
        {
            // Default that signals SaveCosmosDBScript has no implementation; the wrapper converts
            // it into a 500 response.
            throw new NotImplementedException(nameof(SaveCosmosDBScriptAsync));
        }
           
        /// <summary>
        /// Invoke action [SaveCosmosDB]
        /// </summary>
        async Task<ActionResult<ApiCollectionDto>> SaveCosmosDB(ActionPostRequestDto data)
        {
            dynamic result;

            try
            {
                // Exception handling and envelope shape match the other actions in this class.
                result = await SaveCosmosDBAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            var apiCollection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [new() { Data = result }],
                    Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
                }
            };

            return Ok(apiCollection);
        }

        /// <summary>
        /// Must be overridden in a derived class.
        /// </summary>
        protected virtual Task<dynamic?> SaveCosmosDBAsync(ActionPostRequestDto data)
        {
            // SaveCosmosDB answers 500 with body "SaveCosmosDBAsync" until a derived controller
            // overrides this hook.
            throw new NotImplementedException(nameof(SaveCosmosDBAsync));
        }
           
        /// <summary>
        /// Invoke action [SaveDataFactoryPipelineFailedRun]
        /// </summary>
        async Task<ActionResult<ApiCollectionDto>> SaveDataFactoryPipelineFailedRun(ActionPostRequestDto data)
        {
            dynamic result;

            try
            {
                // The hook decides what is stored for a failed pipeline run and what is returned;
                // the wrapper only wraps that result.
                result = await SaveDataFactoryPipelineFailedRunAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            var apiCollection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [new() { Data = result }],
                    Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
                }
            };

            // The Href in the envelope is the request's own display URL, query string included.
            return Ok(apiCollection);
        }

        /// <summary>
        /// Must be overridden in a derived class.
        /// </summary>
        protected virtual Task<dynamic?> SaveDataFactoryPipelineFailedRunAsync(ActionPostRequestDto data)
        {
            // Not overridden, this makes SaveDataFactoryPipelineFailedRun return 500 with the
            // hook's name as the body.
            throw new NotImplementedException(nameof(SaveDataFactoryPipelineFailedRunAsync));
        }
           
        /// <summary>
        /// Invoke action [SaveDataFactoryPipeline]
        /// </summary>
        async Task<ActionResult<ApiCollectionDto>> SaveDataFactoryPipeline(ActionPostRequestDto data)
        {
            dynamic result;

            try
            {
                // Any exception thrown here becomes a 500 with only its message, for example when
                // the hook rejects the posted data.
                result = await SaveDataFactoryPipelineAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            var apiCollection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [new() { Data = result }],
                    Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
                }
            };

            return Ok(apiCollection);
        }

        /// <summary>
        /// Must be overridden in a derived class.
        /// </summary>
        protected virtual Task<dynamic?> SaveDataFactoryPipelineAsync(ActionPostRequestDto data)
        {
            // Default hook for SaveDataFactoryPipeline; throws until overridden.
            throw new NotImplementedException(nameof(SaveDataFactoryPipelineAsync));
        }
           
        /// <summary>
        /// Invoke action [SaveDataFactory]
        /// </summary>
        async Task<ActionResult<ApiCollectionDto>> SaveDataFactory(ActionPostRequestDto data)
        {
            dynamic result;

            try
            {
                // The result is passed through as dynamic, so the hook may return any object for
                // serialization.
                result = await SaveDataFactoryAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            var apiCollection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [new() { Data = result }],
                    Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
                }
            };

            return Ok(apiCollection);
        }

        /// <summary>
        /// Must be overridden in a derived class.
        /// </summary>
        protected virtual Task<dynamic?> SaveDataFactoryAsync(ActionPostRequestDto data)
        {
            // SaveDataFactory falls back to this hook, and its wrapper turns the exception into a
            // 500.
            throw new NotImplementedException(nameof(SaveDataFactoryAsync));
        }
           
        /// <summary>
        /// Invoke action [SaveEventGridTopicSubscription]
        /// </summary>
        async Task<ActionResult<ApiCollectionDto>> SaveEventGridTopicSubscription(ActionPostRequestDto data)
        {
            dynamic result;

            try
            {
                // Same wrapper contract: a thrown exception becomes a 500 with its message, and a
                // returned value becomes the single item.
                result = await SaveEventGridTopicSubscriptionAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            var apiCollection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [new() { Data = result }],
                    Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
                }
            };

            return Ok(apiCollection);
        }

        /// <summary>
        /// Must be overridden in a derived class.
        /// </summary>
        protected virtual Task<dynamic?> SaveEventGridTopicSubscriptionAsync(ActionPostRequestDto data)
        {
            // Default hook for SaveEventGridTopicSubscription; throws until overridden.
            throw new NotImplementedException(nameof(SaveEventGridTopicSubscriptionAsync));
        }
           
        /// <summary>
        /// Invoke action [SaveEventGridTopic]
        /// </summary>
        async Task<ActionResult<ApiCollectionDto>> SaveEventGridTopic(ActionPostRequestDto data)
        {
            dynamic result;

            try
            {
                // Awaits the topic hook; nothing after the catch runs when it throws.
                result = await SaveEventGridTopicAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            var apiCollection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [new() { Data = result }],
                    Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
                }
            };

            return Ok(apiCollection);
        }

        /// <summary>
        /// Must be overridden in a derived class.
        /// </summary>
        protected virtual Task<dynamic?> SaveEventGridTopicAsync(ActionPostRequestDto data)
        {
            // Until overridden, SaveEventGridTopic returns 500 with body
            // "SaveEventGridTopicAsync".
            throw new NotImplementedException(nameof(SaveEventGridTopicAsync));
        }
           
        /// <summary>
        /// Invoke action [SaveEventHubNamespace]
        /// </summary>
        async Task<ActionResult<ApiCollectionDto>> SaveEventHubNamespace(ActionPostRequestDto data)
        {
            dynamic result;

            try
            {
                // The namespace hook gets the whole ActionPostRequestDto, and its result is
                // wrapped without change.
                result = await SaveEventHubNamespaceAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            var apiCollection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [new() { Data = result }],
                    Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
                }
            };

            return Ok(apiCollection);
        }

        /// <summary>
        /// Must be overridden in a derived class.
        /// </summary>
        protected virtual Task<dynamic?> SaveEventHubNamespaceAsync(ActionPostRequestDto data)
        {
            // Default for SaveEventHubNamespace; the wrapper reports it as a 500.
            throw new NotImplementedException(nameof(SaveEventHubNamespaceAsync));
        }
           
        /// <summary>
        /// Invoke action [SaveEventHub]
        /// </summary>
        async Task<ActionResult<ApiCollectionDto>> SaveEventHub(ActionPostRequestDto data)
        {
            dynamic result;

            try
            {
                // Any exception from the event hub hook is reduced to its message in a 500
                // response.
                result = await SaveEventHubAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            var apiCollection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [new() { Data = result }],
                    Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
                }
            };

            return Ok(apiCollection);
        }

        /// <summary>
        /// Must be overridden in a derived class.
        /// </summary>
        protected virtual Task<dynamic?> SaveEventHubAsync(ActionPostRequestDto data)
        {
            // Default for SaveEventHub; throws until overridden.
            throw new NotImplementedException(nameof(SaveEventHubAsync));
        }
           
        /// <summary>
        /// Invoke action [SaveFunctionFailedExecution]
        /// </summary>
        async Task<ActionResult<ApiCollectionDto>> SaveFunctionFailedExecution(ActionPostRequestDto data)
        {
            dynamic result;

            try
            {
                // The hook records the failed function execution; the wrapper only shapes its
                // result or its error into a response.
                result = await SaveFunctionFailedExecutionAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            var apiCollection = new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [new() { Data = result }],
                    Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
                }
            };

            // 200 with a one-item envelope, matching every other save action in this class.
            return Ok(apiCollection);
        }

        /// <summary>
        /// Must be overridden in a derived class.
        /// </summary>
        protected virtual Task<dynamic?> SaveFunctionFailedExecutionAsync(ActionPostRequestDto data)
        {
            // Until overridden, SaveFunctionFailedExecution returns 500 with body
            // "SaveFunctionFailedExecutionAsync".
            throw new NotImplementedException(nameof(SaveFunctionFailedExecutionAsync));
        }
    }
}
