  using Gallerel.Libraries.Azure.Connections;
  using Gallerel.Libraries.Azure.Connections.Interfaces;
  using Gallerel.Libraries.Azure.Models;
  using Newtonsoft.Json;
  using System;
  using System.Collections.Generic;
  using System.Net;

  namespace Gallerel.Libraries.Azure.Managers
  {
    /// <summary>
    /// Base for managers that call the management API; it owns the connection and the shared retry
    /// and paging logic.
    /// </summary>
    public abstract class _BaseManager
      {
          internal AzureApiConnection _azureApiConnection;

          // True? Only for debugging purpose!
            private bool debug = false;

          public _BaseManager(IAzureApiConnection azureApiConnection)
          {
              if (azureApiConnection == null)
              {
                  throw new ArgumentException("azureApiConnection can not be null");
              }

              // The cast means only an AzureApiConnection is accepted; any other
              // IAzureApiConnection implementation throws InvalidCastException here.
              _azureApiConnection = (AzureApiConnection)azureApiConnection;
          }

          public bool Debug
          {
              get
              {
                  return debug;
              }
              set
              {
                  debug = value;
                  // The flag is pushed to the connection as well, so the setter must run after the
                  // constructor has assigned it.
                  _azureApiConnection.Debug = debug;
              }
          }

          #region Methods

          internal T Post<T>(string partUrl, ApiVersion apiVersion)
          {
            return this.Post<T>(partUrl, null, null, apiVersion);
          }

          /// <summary>
          /// At most two attempts: the first failure may renew an expired token and loop once, and
          /// a second failure always throws because the flag is already set.
          /// </summary>
          internal T Post<T>(string partUrl, Flurl.QueryParamCollection queryParameters, Dictionary<string,string> headers, ApiVersion apiVersion)
          {
            Gallerel.Libraries.Api.ApiResponse result;

            bool retryAndRecalculateNeeded = false;

            do
            {
                // Execute API call
                result = _azureApiConnection.Managment.HttpPost(partUrl, queryParameters, headers, apiVersion);

                // Check and handle if error occured
                if (result.Exception != null)
                {
                  // If http response code is 401 (unauthorized continue otherwise exit)
                  if (!retryAndRecalculateNeeded && RetryAfterCheckForExpiredAuthenticationToken(result))
                  {
                      retryAndRecalculateNeeded = true;
                  }
                  else
                  {
                    // The cow dropped the glass ;-((
                    throw new Gallerel.Libraries.Api.Exceptions.ApiResponseException(result);
                  }
                }
                else
                {
                  retryAndRecalculateNeeded = false; // No need for retry
                }

            } while (retryAndRecalculateNeeded);

            // Returns default(T) when the body is empty or the JSON is a null literal.
            return JsonConvert.DeserializeObject<T>(result.Body);
          }

          internal T Get<T>(string partUrl, ApiVersion apiVersion)
          {
            return this.Get<T>(partUrl, null, apiVersion);
          }

          /// <summary>
          /// Same one-retry rule as Post; query parameters pick the overload, and null means none
          /// are sent.
          /// </summary>
          internal T Get<T>(string partUrl, Flurl.QueryParamCollection queryParameters, ApiVersion apiVersion)
          {
            Gallerel.Libraries.Api.ApiResponse result;

            bool retryAndRecalculateNeeded = false;

            do
            {
                // Execute API call
                if (queryParameters != null)
                {
                  result = _azureApiConnection.Managment.HttpGet(partUrl, queryParameters, apiVersion);
                }
                else
                {
                  result = _azureApiConnection.Managment.HttpGet(partUrl, apiVersion);
                }

                // Check and handle if error occured
                if (result.Exception != null)
                {
                  // If http response code is 401 (unauthorized continue otherwise exit)
                  if (!retryAndRecalculateNeeded && RetryAfterCheckForExpiredAuthenticationToken(result))
                  {
                      retryAndRecalculateNeeded = true;
                  }
                  else
                  {
                    // The cow dropped the glass ;-((
                    throw new Gallerel.Libraries.Api.Exceptions.ApiResponseException(result);
                  }
                }
                else
                {
                  retryAndRecalculateNeeded = false; // No need for retry
                }

            } while (retryAndRecalculateNeeded);
            
            return JsonConvert.DeserializeObject<T>(result.Body);
          }

          /// <summary>
          /// Checks if there are more pages that should be executed
          /// </summary>
          /// <typeparam name="T"></typeparam>
          /// <param name="partUrl"></param>
          /// <param name="apiVersion"></param>
          /// <returns></returns>
          internal List<T> GetList<T>(string partUrl, ApiVersion apiVersion)
          {
            return this.GetList<T>(partUrl, null, apiVersion);
          }

          /// <summary>
          /// Checks if there are more pages that should be executed
          /// </summary>
          /// <typeparam name="T"></typeparam>
          /// <param name="partUrl"></param>
          /// <param name="queryParameters"></param>
          /// <param name="apiVersion"></param>
          /// <returns></returns>
          internal List<T> GetList<T>(string partUrl, Flurl.QueryParamCollection queryParameters, ApiVersion apiVersion)
          {
            bool retryAndRecalculateNeeded = false;
            List<T> mergedResultList = new List<T>();
            Models.Base.AzureApiResult<T> apiResultObject = null;

            do
            {
              Gallerel.Libraries.Api.ApiResponse result;

              // Execute API call
              if (apiResultObject == null)
              {
                if (queryParameters != null)
                {
                  result = _azureApiConnection.Managment.HttpGet(partUrl, queryParameters, apiVersion);
                }
                else
                {
                  result = _azureApiConnection.Managment.HttpGet(partUrl, apiVersion);
                }
              }
              else
              {
                // Use NextLink uri to get more data
                result = _azureApiConnection.Managment.HttpGet((Models.Base.IApiResultNextLink)apiResultObject);
              }

              // Check and handle if error occured
              if (result.Exception != null)
              {
                // If http response code is 401 (unauthorized continue otherwise exit)
                if (!retryAndRecalculateNeeded && RetryAfterCheckForExpiredAuthenticationToken(result))
                {
                    retryAndRecalculateNeeded = true;
                }
                else
                {
                  // The cow dropped the glass ;-((
                  throw new Gallerel.Libraries.Api.Exceptions.ApiResponseException(result);
                }
              }
              else
              {
                retryAndRecalculateNeeded = false; // No need for retry
                apiResultObject = JsonConvert.DeserializeObject<Models.Base.AzureApiResult<T>>(result.Body);
                if (apiResultObject == null)
                {
                  // A null deserialization ends paging and returns whatever pages have already
                  // been merged.
                  return mergedResultList;
                }
                else
                {
                  // Value must not be null here; AddRange throws ArgumentNullException for a null
                  // page.
                  mergedResultList.AddRange(apiResultObject.Value);
                }
              }
            } while (retryAndRecalculateNeeded || !string.IsNullOrWhiteSpace(apiResultObject.NextLink));

            return mergedResultList;
          }

          /// <summary>
          /// Gets one single object.
          /// </summary>
          /// <typeparam name="T">Any Model Type</typeparam>
          /// <param name="partUrl"></param>
          /// <param name="apiVersion"></param>
          /// <returns></returns>
          internal T GetExplicitType<T>(string partUrl, ApiVersion apiVersion)
          {
            return this.GetExplicitType<T>(partUrl, null, apiVersion);
          }
          /// <summary>
          /// After a token renewal the request is made again through Get, which applies the same
          /// one-retry rule.
          /// </summary>
          internal T GetExplicitType<T>(string partUrl, Flurl.QueryParamCollection queryParameters, ApiVersion apiVersion)
          {
            Gallerel.Libraries.Api.ApiResponse result;

            // Execute API call
            if (queryParameters != null)
            {
              result = _azureApiConnection.Managment.HttpGet(partUrl, queryParameters, apiVersion);
            }
            else
            {
              result = _azureApiConnection.Managment.HttpGet(partUrl, apiVersion);
            }

            // Check and handle if error occured
            if (result.Exception != null)
            {
              // If http response code is 401 or handled exception (unauthorized continue otherwise exit)
              if (!RetryAfterCheckForExpiredAuthenticationToken(result))
              {
                  // The cow dropped the glass ;-((
                  throw new Gallerel.Libraries.Api.Exceptions.ApiResponseException(result);
              }
            }
            else
            {
              return JsonConvert.DeserializeObject<T>(result.Body);
            }

            return this.Get<T>(partUrl, queryParameters, apiVersion);
          }

          /// <summary>
          /// Verify if Http response "expired Authentication Token"
          /// </summary>
          /// <param name="apiResponse"></param>
          /// <returns></returns>
          private bool RetryAfterCheckForExpiredAuthenticationToken(Gallerel.Libraries.Api.ApiResponse apiResponse)
          {
            if (apiResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
              // Check if token has expired.
              if (apiResponse.Headers.ContainsKey("WWW-Authenticate"))
              {
                try
                {
                  // The dynamic access throws when the body is not JSON or has no error.code, and
                  // the empty catch turns that into false.
                  dynamic body = JsonConvert.DeserializeObject<object>(apiResponse.Body);

                  if (body.error.code == "ExpiredAuthenticationToken")
                  {
                      _azureApiConnection.Managment.ForceNewAuthenticationToken(AzureApiType.Managment);
                      return true;
                  }
                }
                catch
                {
                  // Nothing to do;
                }
              }
            }

            return false;
          }

          #endregion
      }
  }
