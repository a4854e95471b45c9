/*
 * Checks one web service and turns each result into resource statuses on the shared web service
 * object; the interval is handed to the base work item. Each Run refreshes the service's Resource
 * identity and sends the request through a WebRequester. It then rebuilds or clears a separate
 * certificate resource from the first returned certificate. For a response that arrived, it
 * updates running response-time figures and checks status codes, then body evaluations, then
 * response time, taking the first check that reports a problem. Timeouts, a missing HTTPS endpoint
 * and other failures get fixed error codes, and when retries are allowed, failures show the retry
 * status until the retry budget runs out.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.WebServices.Models;
using Gallerel.MonitoringAgent.WebServices.Models.Data;

namespace Gallerel.MonitoringAgent.WebServices.WorkerItems
{
    /// <summary>
    /// Work item that connects with a webservice, generates statuses for it based on the response and updates it
    /// </summary>
    public class WebRequestWorkerItem : WorkItem
    {
        #region Fields

        /// <summary>
        /// Internal and writable, so other code in the assembly can replace the requester that Run
        /// uses.
        /// </summary>
        internal WebRequester _webRequester;
        private readonly WebService _webService;
        /// <summary>
        /// Readonly and set to 0 in the constructor, so every SendRequest call receives 0.
        /// </summary>
        private readonly int _requestTries;

        /// <summary>
        /// The retry budget. -2 means not loaded yet, -1 means used up, and other values count down
        /// from RetryCount, as the retry block at the end of Run shows.
        /// </summary>
        private int _retries;
        /// <summary>
        /// The warning and error counters track the current streak of consecutive samples over each
        /// threshold, with an average over just that streak. A sample that does not exceed the
        /// threshold resets both to 0.
        /// </summary>
        private long _warningSamplesCount;
        private long _warningAverageResponseTime;
        private long _errorSamplesCount;
        private long _errorAverageResponseTime;
        /// <summary>
        /// These cover every sample that got a response and are never reset.
        /// </summary>
        private long _averageResponseTime;
        private long _averageSamplesCount;

        public bool IsDeleted { get; private set; }

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The web service is kept by reference, so the Resource, ResourceCertificate, Updating
        /// flag and response time history written here are seen by anyone holding the same object.
        /// A new Resource starts as OK with empty log text.
        /// </summary>
        internal WebRequestWorkerItem(ref WebService webService, double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            IsDeleted = false;
            _webService = webService;
            _webRequester = new WebRequester(ref settings);
            _requestTries = 0;

            _retries = -2;
            _warningSamplesCount = 0;
            _warningAverageResponseTime = 0;
            _errorSamplesCount = 0;
            _errorAverageResponseTime = 0;
            _averageResponseTime = 0;
            _averageSamplesCount = 0;

            _webService.Resource = new Resource()
            {
                  Name = webService.Name
                , Description = webService.Description
                , LogText = string.Empty
                , ApplicationId = webService.ApplicationId.GetValueOrDefault()
                , CategoryId = WebServicesCategories.WebService
                , StatusCode = ResourceStatusCode.OK
            };

            // The service name is added to the item name so each instance can be told apart.
            WorkItemName = "WebRequestWorkerItem_" + webService.Name;
        }

        #endregion Constructors

        #region Methods

        protected override void Run()
        {
            var logtxt = String.Empty;
            var statuscode = ResourceStatusCode.OK;

            try
            {
                var stopWatch = new Stopwatch();

                stopWatch.Start();

                // The identity fields are copied again on each run, so a changed name, description
                // or application shows up without building a new work item.
                _webService.Resource.Name = _webService.Name;
                _webService.Resource.Description = _webService.Description;
                _webService.Resource.ApplicationId = _webService.ApplicationId.GetValueOrDefault();
                _webService.Resource.CategoryId = WebServicesCategories.WebService;

                var serverData = _webRequester.SendRequest(_webService, _requestTries);


                // The certificate resource is rebuilt from OK on every run that returns
                // certificates, so an earlier error clears once the certificate is fine. When no
                // certificates come back, it is set to null.
                if (serverData.Certificates != null)
                {
                    _webService.ResourceCertificate = new Resource()
                    {
                          Name = _webService.Name,
                          Description = "",
                          LogText = string.Empty,
                          ApplicationId = _webService.ApplicationId.GetValueOrDefault(),
                          CategoryId = WebServicesCategories.Certificate,
                          StatusCode = ResourceStatusCode.OK
                    };

                    // Only the first certificate is judged. An empty list makes First throw, which
                    // the catch below reports as UnknowError.
                    var serverDataCertificate = serverData.Certificates.First();

                    if (serverDataCertificate.SslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
                    {                        
                        _webService.ResourceCertificate.StatusCode = ResourceStatusCode.Error;
                        if (serverDataCertificate.Errors != null && serverDataCertificate.Errors.Count > 0)
                        {
                            // Joins all error texts with commas, so A and B become "A, B". LogText
                            // is empty at this point, so += just sets it.
                            _webService.ResourceCertificate.LogText += serverDataCertificate.Errors.Aggregate((current, next) => current + ", " + next);                                
                        }
                        else
                        {
                            _webService.ResourceCertificate.LogText = "Invalid certificate";
                        }
                    }

                    // Expiry is checked only after the SSL policy check passed. The error
                    // threshold is tried first, and the warning threshold only when the error one
                    // did not trip; a threshold of zero or less is skipped. With error 7 and
                    // warning 30 days, expiry in 20 days gives Warning and expiry in 5 days gives
                    // Error.
                    if (_webService.ResourceCertificate.StatusCode != ResourceStatusCode.Error)
                    {
                        if (_webService.Request.HttpsCertificateErrorDays > 0)
                        {
                            if (serverDataCertificate.NotAfter < DateTime.Now.AddDays(_webService.Request.HttpsCertificateErrorDays))
                            {
                                _webService.ResourceCertificate.StatusCode = ResourceStatusCode.Error;
                                _webService.ResourceCertificate.LogText = string.Format("The certificate expires in less than {0} days",_webService.Request.HttpsCertificateErrorDays);
                            }
                            else
                            {
                                if (_webService.Request.HttpsCertificateWarningDays > 0)
                                {
                                    if (serverDataCertificate.NotAfter < DateTime.Now.AddDays(_webService.Request.HttpsCertificateWarningDays))
                                    {
                                        _webService.ResourceCertificate.StatusCode = ResourceStatusCode.Warning;
                                        _webService.ResourceCertificate.LogText = string.Format("The certificate expires in less than {0} days",_webService.Request.HttpsCertificateWarningDays);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (_webService.Request.HttpsCertificateWarningDays > 0)
                            {
                                if (serverDataCertificate.NotAfter < DateTime.Now.AddDays(_webService.Request.HttpsCertificateWarningDays))
                                {
                                    _webService.ResourceCertificate.StatusCode = ResourceStatusCode.Warning;
                                    _webService.ResourceCertificate.LogText = string.Format("The certificate expires in less than {0} days",_webService.Request.HttpsCertificateWarningDays);
                                }
                            }
                        }
                    }


                }
                else
                {
                    _webService.ResourceCertificate = null;
                }

                // Only a response that arrived without a missing certificate, internal error or
                // timeout counts as a sample and goes through the checks.
                if (!serverData.MissingCert && !serverData.InternalError && !serverData.Timeout)
                {
                    // The post-increment passes the count before this sample, the same count the
                    // warning and error averages receive before their own increment.
                    _averageResponseTime = WebRequesterHelper.GetAverageResponseTime(_averageResponseTime, serverData.ResponseTime, _averageSamplesCount++);
                    _webService.ResponseTimesLastHistory.Enqueue(new ResponseTimeStatistic(serverData.ResponseTime));

                    // Only consecutive exceeding samples count. With a warning time of 1000, the
                    // times 1200, 900, 1300 and 1400 leave a count of 2, because the 900 reset it.
                    if (_webService.Response.WarningTimeEnabled && WebRequesterHelper.IsExpectedResponseTimeExceeded(serverData.ResponseTime, _webService.Response.WarningTime))
                    {
                        _warningAverageResponseTime = WebRequesterHelper.GetAverageResponseTime(_warningAverageResponseTime, serverData.ResponseTime, _warningSamplesCount);
                        _warningSamplesCount++;
                    }
                    else
                    {
                        _warningAverageResponseTime = 0;
                        _warningSamplesCount = 0;
                    }

                    if (_webService.Response.ErrorTimeEnabled && WebRequesterHelper.IsExpectedResponseTimeExceeded(serverData.ResponseTime, _webService.Response.ErrorTime))
                    {
                        _errorAverageResponseTime = WebRequesterHelper.GetAverageResponseTime(_errorAverageResponseTime, serverData.ResponseTime, _errorSamplesCount);
                        _errorSamplesCount++;
                    }
                    else
                    {
                        _errorAverageResponseTime = 0;
                        _errorSamplesCount = 0;
                    }

                    // ErrorCode is reset to the default of a new Resource, which clears the -1, -2
                    // or -3 left by an earlier failure.
                    _webService.Updating = true;
                    _webService.Resource.ErrorCode = new Resource().ErrorCode;
                    statuscode = ResourceStatusCode.OK;
                    logtxt = "";

                    // The checks run in priority order and stop at the first one that returns a
                    // resource. If none returns one, the status stays OK with empty log text.
                    var genericResource = WebRequesterHelper.ValidateExpectedHttpStatusCodes(serverData, _webService);

                    if (genericResource != null)
                    {
                        statuscode = genericResource.StatusCode;
                        logtxt = genericResource.LogText;
                    }
                    else
                    {
                        var bodyEvaluationResource = WebRequesterHelper.ValidateBodyEvaluation(serverData, _webService);
                        if (bodyEvaluationResource != null)
                        {
                            statuscode = bodyEvaluationResource.StatusCode;
                            logtxt = bodyEvaluationResource.LogText;
                        }
                        else
                        {
                            //Check response time last
                            var responseTimeResource = WebRequesterHelper.ValidateResponseTime(_webService, _warningAverageResponseTime, _errorAverageResponseTime, _warningSamplesCount, _errorSamplesCount);
                            if (responseTimeResource != null)
                            {
                                statuscode = responseTimeResource.StatusCode;
                                logtxt = responseTimeResource.LogText;
                            }
                        }
                    }
                }
                else if (serverData.MissingCert)
                {
                    // MissingCert is tested before Timeout, so it wins when both are set; it gets
                    // error code -3.
                    logtxt = "This connection requires HTTPS, but this configuration has no such endpoint.";
                    _webService.Updating = true;
                    _webService.Resource.ErrorCode = -3;
                    statuscode = ResourceStatusCode.Error;
                }
                else if (serverData.Timeout)
                {
                    // A timeout of zero or less is reported as 120 seconds, so Timeout 0 puts a
                    // 120 second span into the message; it gets error code -2.
                    int timeout = 120;
                    if (_webService.Request.Timeout > 0)
                    {
                        timeout = _webService.Request.Timeout;
                    }

                    logtxt = "Could not get any response from the Web Service within the timeout threshold of " + new TimeSpan(0, 0, timeout).ToReadableString();
                    _webService.Updating = true;
                    _webService.Resource.ErrorCode = -2;
                    statuscode = ResourceStatusCode.Error;
                }
                else
                {
                    // Covers InternalError and any other failed response with error code -1 and
                    // UnknowError. The resource gets a generic text, while the exception message
                    // and any inner message go to the error log.
                    _webService.Updating = true;
                    _webService.Resource.ErrorCode = -1;
                    logtxt = "There is no response from the Web Service. Please enable detailed debug information (Debug) from the remote configuration and check the Diagnostics files";

                    // Log detailed error
                    var errorMessage = "There is no response from the Web Service (" + _webService.Name + "). Error: " + serverData.Exception.Message + ".";
                    if (serverData.Exception.InnerException != null)
                    {
                        errorMessage = errorMessage + serverData.Exception.InnerException.Message;
                    }

                    LogError(errorMessage, null);

                    statuscode = ResourceStatusCode.UnknowError; // 3
                }

                stopWatch.Stop();
            }
            catch (Exception e)
            {
                // Any exception in the steps above ends as UnknowError with the exception message
                // as log text; Updating may already be true and is cleared below.
                LogError("Failed to get status for resource", e);
                statuscode = ResourceStatusCode.UnknowError; // 3
                logtxt = e.Message;
            }

            // With retries allowed, a failure shows RetryStatusCode until the budget is spent.
            // With RetryCount 2, the first failure loads 2 and counts down to 1, and the next two
            // failures reach 0 and then -1 while still hidden. The fourth failure shows the real
            // status, so RetryCount + 1 failures in a row are hidden.
            if (_webService.Request.AllowRetries)
            {
                // Handle retries and Set Resource Status
                if (statuscode == ResourceStatusCode.Error || statuscode == ResourceStatusCode.UnknowError)
                {
                    // Once the budget is used up, the real status and text are published, and
                    // every further failure is published the same way until a success refills the
                    // budget.
                    if (_retries == -1 && _webService.Request.RetryCount >= 0)
                    {
                        _webService.Resource.LogText = logtxt; //Save last error log text
                        _webService.Resource.StatusCode = statuscode;
                    }
                    else
                    {
                        // -2 is the starting value, so the budget is loaded from RetryCount on the
                        // first failure after start.
                        if (_retries == -2) // Set retries value
                        {
                            _retries = _webService.Request.RetryCount;
                        }

                        // The real log text is dropped while retrying, and only a Warning retry
                        // status gets the text "Retrying".
                        _webService.Resource.LogText = "";
                        _webService.Resource.StatusCode = _webService.Request.RetryStatusCode;

                        if (_webService.Resource.StatusCode == ResourceStatusCode.Warning)
                        {
                            _webService.Resource.LogText = "Retrying";
                        }

                        // With a negative RetryCount, the used-up case is never reached, because
                        // it also requires RetryCount to be zero or more.
                        if (_retries >= 0) // Negative times forever
                        {
                            _retries--;
                        }
                    }
                }
                else
                {
                    // A success is published at once and refills the budget to RetryCount.
                    _webService.Resource.StatusCode = statuscode;
                    _webService.Resource.LogText = logtxt;
                    _retries = _webService.Request.RetryCount;
                }
            }
            else
            {
                // Without retries, every result is published as it is.
                _webService.Resource.StatusCode = statuscode;
                _webService.Resource.LogText = logtxt;
            }

            // Updating is cleared on every path, including after an exception.
            _webService.Updating = false;
        }

        internal void UpdateWebService(WebService webService)
        {
            // Only the polling interval is taken from the given web service, converted from
            // seconds to milliseconds; _webService keeps pointing at the object passed to the
            // constructor.
            UpdateInterval(TimeHelper.SecondsToMilliseconds(webService.PollingInterval));
        }

        #endregion Methods
    }
}
