/*
 * Web API controller in the update client that relays requests to remote update services through
 * ApiConnectionManager, authenticating with UpdateServiceKey, and wraps the replies as
 * Collection+JSON responses. Most actions pass the caller's address, an action name and the posted
 * model to the shared forwarding helpers and turn any exception into Response_Exception. Locate
 * builds a pick-list from discovered services and flags any it cannot reach or whose version
 * differs from this client's. The uploaded-file and backup actions accept only addresses found in
 * the configured customer installations, which GetDistinctAddresses collects, and RestoreBackup
 * also matches customer, environment and file name to one installation before it restores.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Network.AutoDiscovery;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Update;
using Gallerel.Libraries.Models.Update.AppSettings;
using Gallerel.Libraries.Models.Update.DatabaseServer;
using Gallerel.Libraries.Models.Update.Types;
using Gallerel.Libraries.Models.Update.Types.Abstract;
using Newtonsoft.Json;
using Gallerel.UpdateClient.Helpers;
using Gallerel.UpdateClient.Models.Settings;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.ServiceProcess;
using System.Web;
using System.Web.Http;

namespace Gallerel.UpdateClient.ApiControllers
{
    /// <summary>
    /// Manage services/files/Sql on remote machines and local
    /// </summary>
    public class UpdateServiceController : BaseApiController
    {
        /// <summary>
        /// Check if API is alive
        /// GET: api/updateservice/isalive/?address=
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpGet, ActionName("IsAlive")]
        public HttpResponseMessage IsAlive(string address)
        {
            // One Collection serves both outcomes; its Items are set to a single Item whose Data
            // is true or false.
            var responseCollection = new Collection();

            try
            {
                // A malformed or unreachable address throws here or in IsAlive; the empty catch
                // turns that into the false answer instead of an error response.
                var requester = new ApiConnectionManager(address, UpdateServiceKey);

                if (requester.IsAlive())
                {
                    responseCollection.Items = new List<Item>()
                    {
                        new Item()
                        {
                            Data = true
                        }
                    };

                    // The answer is always HTTP 200; the caller reads liveness from Data, not from
                    // the status code.
                    return this.Response_Ok(responseCollection);
                }
            }
            catch
            {
                // Ignore
            }

            responseCollection.Items = new List<Item>()
            {
                new Item()
                {
                    Data = false
                }
            };

            return this.Response_Ok(responseCollection);
        }

        /// <summary>
        /// Locate update services
        /// GET: api/updateservice/locate/
        /// </summary>
        /// <returns></returns>
        [HttpGet, ActionName("Locate")]
        public HttpResponseMessage Locate(string address)
        {
            // The outer catch covers only failures of the discovery call and response setup;
            // errors while handling one location are swallowed inside the loop, so a bad record
            // never fails the whole request.
            try
            {
                var probeHelper = ProbeHelper.Instance;
                // Each result carries a Data string holding JSON for an AutoDiscoveryInformation,
                // which is parsed below.
                var locations = probeHelper.Get();

                var responseCollection = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection
                {
                    Items = new List<Item>()
                };

            	var remoteAddresses = new List<AutoDiscoveryInformation>();
				
                // Because the try wraps the whole location, one failing URI inside
                // information.Locations ends processing of that location's remaining URIs, though
                // other locations still run.
                foreach (var location in locations)
                {
                    try
                    {
                        // The file version of the assembly containing UpdateHelper is taken as
                        // this client's version and compared with each remote service's reported
                        // version.
                        var thisAssembly = Assembly.GetAssembly(typeof(UpdateHelper));
                        var fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(thisAssembly.Location);

                        var serverVersion = fileVersion.FileVersion;

                        var information = JsonConvert.DeserializeObject<AutoDiscoveryInformation>(location.Data);

						remoteAddresses.Add(information);
						
						// A single discovered machine may advertise several URIs; each becomes its
						// own autocomplete entry.
						foreach (var addr in information.Locations)
						{
							var requester = new ApiConnectionManager(addr.Uri, UpdateServiceKey);
							var connectable = requester.IsAlive();

							Gallerel.Libraries.Models.Generic.Artifacts.Information info = null;

							// Information is requested only from services that answered IsAlive,
							// so info stays null for unreachable ones and the version check below
							// reports it as unknown.
							if (connectable)
							{
								info = requester.Information();
							}

							// The version is HTML-encoded because it is embedded in the HTML
							// description shown to the user.
							string clientVersion = HttpUtility.HtmlEncode(info?.Version);

							// A null here means no version was obtained, because either the
							// service was unreachable or it returned no version.
							if (clientVersion == null)
							{
								clientVersion = "<span class=\"text-danger\"><i class=\"far fa-fw fa-exclamation-triangle\"></i> Could not get the version of the Gallerel Update Service</span>";
							}
							else if (!Gallerel.Libraries.Common.Generic.Strings.Compare(info.Version, serverVersion))
							{
								// The text already holds the encoded version, so this message
								// wraps it rather than re-encoding it.
								clientVersion = $"<span class=\"text-danger\"><i class=\"far fa-fw fa-exclamation-triangle\"></i>There is a mismatch in the version for the Gallerel Update Client ({clientVersion}) and the Gallerel Update Service ({serverVersion})</span>";
							}

							// Value is the URI the user picks; Description is a multi-line HTML
							// fragment with the encoded machine name, reachability and version
							// status.
							responseCollection.Items.Add(new Item() { Data = new AutocompleteInformation()
							{
								Value = addr.Uri,
								Description = $"Machine Name: {HttpUtility.HtmlEncode(information.MachineName)}\r\nConnectable: {(connectable ? "Yes" : "<span class=\"text-danger\"><i class=\"far fa-fw fa-exclamation-triangle\"></i> No (Check firewalls and so on)</span>")}\r\nVersion: {clientVersion}"
							} });
						}
                    }
                    catch
                    {
                        // Ignore
                    }
                }

                // An empty Items list is still returned as a success when nothing was discovered
                // or every location failed.
                return this.Response_Ok(responseCollection);
            }
            catch (Exception e)
            {
                return Response_Exception(Request, e);
            }
        }


        /// <summary>
        /// Locate web applications matching input criteria
        /// POST:  api/updateservice/WebApplicationSearchSite/?=address:
        /// </summary>
        /// <param name="application"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("WebApplicationSearchSite")]
        public HttpResponseMessage WebApplicationSearchSite([FromBody]WebApplication application, string address)
        {
            try
            {
                // The action name string is sent on to the remote service as is, so it must match
                // the remote endpoint name; the same forward-and-catch shape repeats in the
                // actions below.
                return this.PostSearch(address, "WebApplicationSearchSite", application);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }


        /// <summary>
        /// Locate web applications matching input criteria
        /// POST:  api/updateservice/WebApplicationSearchVirtualPath/?=address:
        /// </summary>
        /// <param name="application"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("WebApplicationSearchVirtualPath")]
        public HttpResponseMessage WebApplicationSearchVirtualPath([FromBody]WebApplication application, string address)
        {
            try
            {
                return this.PostSearch(address, "WebApplicationSearchVirtualPath", application);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }


        /// <summary>
        /// Locate web applications matching input criteria
        /// POST:  api/updateservice/WebApplicationSearchApplicationPool/?=address:
        /// </summary>
        /// <param name="application"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("WebApplicationSearchApplicationPool")]
        public HttpResponseMessage WebApplicationSearchApplicationPool([FromBody]WebApplication application, string address)
        {
            try
            {
                return this.PostSearch(address, "WebApplicationSearchApplicationPool", application);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }


        /// <summary>
        /// Locate path matching input criteria
        /// POST: api/updateservice/ServerPath/?=address:
        /// </summary>
        /// <param name="serverPath"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("ServerPath")]
        public HttpResponseMessage ServerPath([FromBody]ServerPath serverPath, string address)
        {
            try
            {
                return this.PostSearch(address, "ServerPath", serverPath);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }


        /// <summary>
        /// Database Test connection
        /// POST:  api/updateservice/DatabaseTestConnection/?=address:
        /// </summary>
        /// <param name="database"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("DatabaseTestConnection")]
        public HttpResponseMessage DatabaseTestConnection([FromBody]Database database, string address)
        {
            try
            {
                // The type argument varies between these forwarding actions (TestConnection here;
                // string, bool or ServiceControllerStatus elsewhere).
                return this.PostToService<TestConnection>(address, "DatabaseTestConnection", database);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }


        /// <summary>
        /// Database default data path
        /// POST:  api/updateservice/DatabaseDefaultDataPath/?=address:
        /// </summary>
        /// <param name="database"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("DatabaseDefaultDataPath")]
        public HttpResponseMessage DatabaseDefaultDataPath([FromBody]Database database, string address)
        {
            try
            {
                return this.PostToService<string>(address, "DatabaseDefaultDataPath", database);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }


        /// <summary>
        /// Database default log path
        /// POST:  api/updateservice/DatabaseDefaultLogPath/?=address:
        /// </summary>
        /// <param name="database"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("DatabaseDefaultLogPath")]
        public HttpResponseMessage DatabaseDefaultLogPath([FromBody]Database database, string address)
        {
            try
            {
                return this.PostToService<string>(address, "DatabaseDefaultLogPath", database);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }


        /// <summary>
        /// Test Windows Account
        /// POST:  api/updateservice/TestAccount/?=address:
        /// </summary>
        /// <param name="account"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("TestAccount")]
        public HttpResponseMessage TestAccount([FromBody]Account account, string address)
        {
            try
            {
                // Logging brackets only this action, so account test failures are recorded in the
                // client log as well as returned to the caller.
                Log.LogDebug("Start Test of Account");

                return this.PostToService<bool>(address, "TestAccount", account);
            }
            catch (Exception ex)
            {
                Log.LogError("Account test failed", ex);

                return Response_Exception(Request, ex);
            }
        }


        /// <summary>
        /// Database exists
        /// POST: api/updateservice/DatabaseExists/?=address:
        /// </summary>
        /// <param name="database"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("DatabaseExists")]
        public HttpResponseMessage DatabaseExists([FromBody]Database database, string address)
        {
            try
            {
                return this.PostToService<bool>(address, "DatabaseExists", database);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }

        /// <summary>
        /// Database default path exists
        /// POST: api/updateservice/DatabaseDefaultPathExists/?=address:
        /// </summary>
        /// <param name="database"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("DatabaseDefaultPathExists")]
        public HttpResponseMessage DatabaseDefaultPathExists([FromBody]Database database, string address)
        {
            try
            {
                return this.PostToService<bool>(address, "DatabaseDefaultPathExists", database);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }


        /// <summary>
        /// SQL Server path
        /// POST: api/updateservice/SqlServerPath/?=address:
        /// </summary>
        /// <param name="serverPath"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("SqlServerPath")]
        public HttpResponseMessage SqlServerPath([FromBody]ServerPath serverPath, string address)
        {
            try
            {
                return this.PostSearch(address, "SqlServerPath", serverPath);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }


        /// <summary>
        /// Test server and account
        /// POST: api/updateservice/ServiceServerConnection/?=address:
        /// </summary>
        /// <param name="service"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("ServiceServerConnection")]
        public HttpResponseMessage ServiceServerConnection([FromBody]WindowsService service, string address)
        {
            try
            {
                return this.PostToService<bool>(address, "ServiceServerConnection", service);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }

        /// <summary>
        /// Test if path is available
        /// POST: api/updateservice/ServicePathAvailable/?=address:
        /// </summary>
        /// <param name="service"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("ServicePathAvailable")]
        public HttpResponseMessage ServicePathAvailable([FromBody]WindowsService service, string address)
        {
            try
            {
                return this.PostToService<bool>(address, "ServicePathAvailable", service);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }


        /// <summary>
        /// Test if Service is installed
        /// POST: api/updateservice/ServiceExists/?=address:
        /// </summary>
        /// <param name="service"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("ServiceExists")]
        public HttpResponseMessage ServiceExists([FromBody]WindowsService service, string address)
        {
            try
            {
                return this.PostToService<bool>(address, "ServiceExists", service);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }



        /// <summary>
        /// Get Service status
        /// POST: api/updateservice/ServiceStatus/?=address:
        /// </summary>
        /// <param name="service"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("ServiceStatus")]
        public HttpResponseMessage ServiceStatus([FromBody]WindowsService service, string address)
        {
            try
            {
                // The status comes back as the ServiceControllerStatus enum from
                // System.ServiceProcess.
                return this.PostToService<ServiceControllerStatus>(address, "ServiceStatus", service);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }



        /// <summary>
        /// Start Service
        /// POST: api/updateservice/ServiceStart/?=address:
        /// </summary>
        /// <param name="service"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("ServiceStart")]
        public HttpResponseMessage ServiceStart([FromBody]WindowsService service, string address)
        {
            try
            {
                return this.PostToService<bool>(address, "ServiceStart", service);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }


        /// <summary>
        /// Stop Service
        /// POST: api/updateservice/ServiceStop/?=address:
        /// </summary>
        /// <param name="service"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("ServiceStop")]
        public HttpResponseMessage ServiceStop([FromBody]WindowsService service, string address)
        {
            try
            {
                return this.PostToService<bool>(address, "ServiceStop", service);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }


        /// <summary>
        /// Service account
        /// POST: api/updateservice/ServiceAccount/?=address:
        /// </summary>
        /// <param name="service"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        [HttpPost, ActionName("ServiceAccount")]
        public HttpResponseMessage ServiceAccount([FromBody]WindowsService service, string address)
        {
            try
            {
                return this.PostToService<bool>(address, "ServiceAccount", service);
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }
		
		
		/// <summary>
		/// Builds the list of addresses the file and backup actions may contact; any address not
		/// produced here is refused.
		/// </summary>
		private IEnumerable<string> GetDistinctAddresses()
        {
            var customers = _appJsonHelper.GetCustomers();
			
			// Each installation contributes six service addresses, one per component, and Distinct
			// removes repeats, e.g. one installation with all six components on one host yields
			// one address.
			return customers.SelectMany(c => c.Installations.SelectMany(i => new List<string> { i.DatabaseInstallation.ServiceAddress, i.LoggingServiceInstallation.ServiceAddress, i.MonitoringServiceInstallation.ServiceAddress, i.WebApiInstallation.ServiceAddress, i.WebClientInstallation.ServiceAddress, i.LogApiInstallation.ServiceAddress})).Distinct();
        }

        /// <summary>
        /// Holds the result for one address: the files reported by that remote service, sent back
        /// to the caller as an item's Data.
        /// </summary>
        private class AddressesWithFiles
        {
            public string Address { get; set; }

            public List<UploadedFileInfo> Files { get; set; }
        }

        /// <summary>
        /// Shape into which each remote file listing is converted, so its property names must match
        /// the JSON the remote service sends.
        /// </summary>
        private class UploadedFileInfo
        {
            public string Name { get; set; }
            public long SizeBytes { get; set; }
            public string Folder { get; set; }
        }
        [HttpGet, ActionName("GetUploadedFiles")]
        public HttpResponseMessage GetUploadedFiles()
        {
            try
            {
                // Each configured address is queried in turn, in a fixed order, and any exception
                // from one of them fails the whole request through the catch.
                var addresses = GetDistinctAddresses().Select(a => new AddressesWithFiles { Address = a }).ToList();
				var key = UpdateServiceKey;
                foreach (var item in addresses)
                {
                    // Uses a short Timeout of 3 so an unresponsive host does not hold the request
                    // long; RestoreBackup uses 120 instead.
                    var thisRequester = new ApiConnectionManager(item.Address, key){
                        Timeout = 3,
                    };

                    var res = thisRequester.GetRequest("GetUploadedFiles");
                    // The remote body is an ApiCollection whose contents are converted into the
                    // local UploadedFileInfo list.
                    item.Files = JsonConvert.DeserializeObject<ApiCollection>(res.Body).ToObject<List<UploadedFileInfo>>();
                }

                var responseCollection = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection
                {
                    Items = addresses.Select(item => new Item
                        {
                            Data = item
                        }).ToList()
                };

                // Returns one Item per configured address, each carrying its address and file
                // list.
                return this.Response_Ok_WithEtag(Request, responseCollection);

            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }

        [HttpPost, ActionName("DeleteUploadedFile")]
        public HttpResponseMessage DeleteUploadedFile(string address, string path, string fileName)
        {
            try
            {
                var addresses = GetDistinctAddresses().ToList();
                // Delete is forwarded only to addresses from the configured installations; any
                // other address gets a 404 and no remote call.
                if (addresses.Contains(address))
                {
                    var thisRequester = new ApiConnectionManager(address, UpdateServiceKey){Timeout = 3};
                    // The path and file name travel together as a two-string tuple in the posted
                    // body.
                    var res = thisRequester.PostAction("DeleteUploadedFile", new Tuple<string, string>(path, fileName));
                    var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(res.Body);
                    return this.Response_Ok_WithEtag(Request, apiCollection.Collection);
                }

                // Reached only when the address is not configured.
                return Response_NotFound(Request, "404", "Delete address is unknown", "Address is not a configured installation address");

            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }

        [HttpGet, ActionName("DownloadUploadedFile")]
        public HttpResponseMessage DownloadUploadedFile(string address, string path, string fileName)
        {
            try
            {
                // Downloads use the same configured-address check as deletes, returning 404 for an
                // unknown address.
                var addresses = GetDistinctAddresses().ToList();
                if (!addresses.Contains(address))
                {
                    return Response_NotFound(Request, "404", "Download address is unknown", "Address is not a configured installation address");
                }

                // Backslashes become forward slashes and the value is URL-encoded for the query
                // string, e.g. "backup\old" becomes "backup%2fold"; a null path throws here and
                // ends in Response_Exception.
                var apiPath = System.Web.HttpUtility.UrlEncode(path.Replace("\\", "/"));
                var apiFileName = System.Web.HttpUtility.UrlEncode(fileName);

                var thisRequester = new ApiConnectionManager(address, UpdateServiceKey){Timeout = 3};
                var res = thisRequester.GetAction("UploadedFileDownload", $"path={apiPath}&fileName={apiFileName}");
                // A transport or API failure reported on the response is rethrown so the catch
                // below builds the error response with its own message.
                if (res.Exception != null)
                {
                    throw new Gallerel.Libraries.Api.Exceptions.ApiResponseException(res);
                }

                // A null result from deserializing the body is reported as a 404 rather than an
                // exception.
                var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(res.Body);
                if (apiCollection == null)
                {
                    return Response_NotFound(Request, "404", "Download path is Missing","ApiResponse is null" );
        }
                
                // The file arrives as a Base64 string in the first item's Data and is decoded into
                // bytes held fully in memory.
                var file = Convert.FromBase64String((string)apiCollection.Collection.Items[0].Data);
                var fileStream = new MemoryStream(file);
                // Construct the response
                var result = new HttpResponseMessage(System.Net.HttpStatusCode.OK)
                {
                    Content = new StreamContent(fileStream)
                };
                // A generic binary content type plus an attachment disposition makes the browser
                // save the file under the requested name.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = fileName };

                return result;
            }
            catch (Exception ex)
            {
                // Any failure, including bad Base64 or a missing item, is returned with this
                // download-specific message.
                return Response_Exception(Request, ex, $"An error was encountered while attempting to retrieve the stream for downloading the file");
            }
        }

        [HttpDelete, ActionName("DeleteAllUploadedFiles")]
        public HttpResponseMessage DeleteAllUploadedFiles()
        {
            try
            {
                var addresses = GetDistinctAddresses().ToList();
                // Addresses are cleared one by one, so if one fails, the earlier ones have already
                // had their files deleted and the later ones are not contacted.
                foreach (var address in addresses)
                {
                    var thisRequester = new ApiConnectionManager(address, UpdateServiceKey){
                        Timeout = 3,
                    };
                    // The remote call is a GET request even though this action is exposed as HTTP
                    // DELETE.
                    var res = thisRequester.GetRequest("DeleteAllUploadedFiles");
                    if (res.Exception != null)
                    {
                        throw new Gallerel.Libraries.Api.Exceptions.ApiResponseException(res);
                    }
                }

                // Success is reported only after every address responded without an exception on
                // its response.
                return this.Response_Ok_WithEtag(Request, new Collection
                {
                    Items = new List<Item>
                    {
                        new Item()
                        {
                            Data = true
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }
		
		/// <summary>
		/// Picks the component of one installation that both lives at the given address and matches
		/// the file name's ending, and returns a copy of its service or web application settings
		/// prepared for restore. At most one output is non-null; both stay null when nothing
		/// matches.
		/// </summary>
		private void AddressFileNameMatch(string address, string fileName, Installation i, out WindowsService winSrv, out WebApplication webApp)
		{
			// Out parameters must be assigned on every path, so both start as null.
			winSrv = null;
			webApp = null;
			var folder = string.Empty;
			var filename = string.Empty;
			var configName = string.Empty;
			// Branches are tried in order and the first match wins; EndsWith is case-sensitive, so
			// "LoggingService.zip" would not match.
			if (i.LoggingServiceInstallation.ServiceAddress == address && fileName.EndsWith("loggingservice.zip"))
			{
				winSrv = i.LoggingServiceInstallation.WindowsService;
				// The config file name is set on the installation's own service object before the
				// copy below, so the copy carries it.
				winSrv.AppConfig = new AppConfig() { Filename = "Gallerel.Service.LoggingServiceHost.exe.config" };
				folder = "Logging Service";
				filename = "loggingservice.zip";
			}
			else if (i.MonitoringServiceInstallation.ServiceAddress == address && fileName.EndsWith("monitoringservice.zip"))
			{
				winSrv = i.MonitoringServiceInstallation.WindowsService;
				winSrv.AppConfig = new AppConfig() { Filename = "Gallerel.Service.MonitoringServiceHost.exe.config" };
				folder = "Monitoring Service";
				filename = "monitoringservice.zip";
			}
			else if (i.WebApiInstallation.ServiceAddress == address && fileName.EndsWith("webapi.zip"))
			{
				webApp = i.WebApiInstallation.WebApplication;
				folder = "WebAPI";
				filename = "webapi.zip";
				configName = "web.config";
			}
			else if (i.WebClientInstallation.ServiceAddress == address && fileName.EndsWith("webclient.zip"))
			{
				webApp = i.WebClientInstallation.WebApplication;
				folder = "WebClient";
				filename = "webclient.zip";
				configName = "web.config";
			}
			else if (i.LogApiInstallation.ServiceAddress == address && fileName.EndsWith("logapi.zip"))
			{
				webApp = i.LogApiInstallation.WebApplication;
				folder = "LogAPI";
				filename = "logapi.zip";
				configName = "web.config";
			}

			// Only the selected object is copied and adjusted; when neither output is set the
			// method returns both as null.
			if (winSrv != null)
			{
				// A JSON round trip yields a separate object, so the Folder and Filename changes
				// below apply to the copy sent to the remote service.
				winSrv = JsonConvert.DeserializeObject<WindowsService>(JsonConvert.SerializeObject(winSrv));
				winSrv.Folder = folder;
				((BaseType)winSrv).Filename = filename;
			}
			else if (webApp != null)
			{
				webApp = JsonConvert.DeserializeObject<WebApplication>(JsonConvert.SerializeObject(webApp));
				webApp.Folder = folder;
				((BaseType)webApp).Filename = filename;
				// Web applications get their config name only here, after the copy, unlike
				// services, whose AppConfig is set before it.
				webApp.WebConfig = new AppConfig() { Filename = configName };
			}
		}
		
        [HttpPost, ActionName("RestoreBackup")]
        public HttpResponseMessage RestoreBackup(string address, string customerName, string environment, string path, string fileName)
        {
            try
            {
            	// Only the exact path "backup" is accepted; any other value throws and reaches the
            	// caller through Response_Exception.
            	if (path != "backup")
            	{
            		throw new Exception("Backup restore blocked, the specified path was not equal to 'backup'");
            	}

            	WindowsService winSrv = null;
				WebApplication webApp = null;

            	// Walks customers by exact name, then that customer's installations, to find the
            	// one this backup belongs to.
            	var customers = _appJsonHelper.GetCustomers();
            	foreach (var c in customers)
            	{
            		if (c.Name == customerName)
            		{
            			foreach (var i in c.Installations)
            			{
            				// The file name must contain "customer-environment", e.g. customer
            				// "acme" and environment "test" require "acme-test" somewhere in the
            				// name, such as "acme-test-webapi.zip".
            				if (i.Environment == environment && fileName.Contains(customerName + "-" + environment))
            				{
            					// With the address of the web API installation and that name, the
            					// webApp output is filled and winSrv stays null.
            					AddressFileNameMatch(address, fileName, i, out winSrv, out webApp);
            					if (winSrv != null || webApp != null)
            					{
            						break;
            					}
            				}
            			}
            			// The inner break leaves only the installation loop; this check also
            			// leaves the customer loop, so the first matching installation is the one
            			// used.
            			if (winSrv != null || webApp != null) break;
            		}
            	}
            	// When nothing matched, the request is refused with the exception after this
            	// block.
            	if (winSrv != null || webApp != null)
                {
                    // A Timeout of 120, far longer than the 3 used by the file actions, gives the
                    // remote restore time to finish.
                    var thisRequester = new ApiConnectionManager(address, UpdateServiceKey){
                        Timeout = 120,
                    };
	                ApiResponse res;
	                if (winSrv != null)
	                {
		                // The unique name is the same "customer-environment" prefix checked
		                // against the file name, e.g. "acme-test".
		                winSrv.BackupFileUniqueName = customerName + "-" + environment;
		                res = thisRequester.PostAction("RestoreServiceBackup", new Tuple<string, string, WindowsService>(path, fileName, winSrv));
	                }
	                else
	                {
		                webApp.BackupFileUniqueName = customerName + "-" + environment;
		                res = thisRequester.PostAction("RestoreWebAppBackup", new Tuple<string, string, WebApplication>(path, fileName, webApp));
	                }
                    // The remote body is parsed as an ApiCollection and its inner collection is
                    // returned to the caller as is.
                    var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(res.Body);
                    return this.Response_Ok_WithEtag(Request, apiCollection.Collection);
                }
            	// Reached when no installation matched the address, customer, environment and file
            	// name together.
            	throw new Exception("Backup restore blocked, the specified address/customer name/environment does not match file name");
            }
            catch (Exception ex)
            {
                return Response_Exception(Request, ex);
            }
        }
    }
}
