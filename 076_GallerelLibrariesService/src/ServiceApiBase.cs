/*
 * Shared request handling for web-hosted services: derived classes inherit API key checks from a
 * request header, Collection+JSON response builders, and helpers for the JSON settings file and
 * the application configuration. The endpoint methods Information, DiagnosticsDownload and
 * DiagnosticsSearch each call IsAuthenticated first, then gather data and wrap it with
 * CreateCollection_SingleOk or CreateCollection_MultipleOk. Each then finishes with
 * Response_Ok_WithEtag, which can answer 304 with no body. Caught exceptions become error
 * collections, and every error builder passes through CollectionResponseError, which sets the
 * status code and content type. The response helpers all read WebOperationContext.Current, so they
 * only work while a request is being handled.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Generic.Base;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.Libraries.Models.Generic.Converters;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Helpers;
using Gallerel.Libraries.Service.Loggers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.ServiceModel.Web;
using System.Text;
using Environment = System.Environment;

namespace Gallerel.Libraries.Service;

public abstract class ServiceApiBase : Log4NetLogger, IBaseContract
{
    /// <summary>
    /// Account name reported as ServiceAccount by Information when the service lookup does not
    /// supply one.
    /// </summary>
    public readonly string _currentUser;
    /// <summary>
    /// Supplies DefaultCacheTime for Information and Environment and ServiceName for
    /// Source_Ok_WithEtag.
    /// </summary>
    private readonly IServiceSettings _settings;
    /// <summary>
    /// Written into the Version of every collection or source that the response helpers return.
    /// </summary>
    public readonly string _version;
    /// <summary>
    /// Its assembly supplies the BuildInformation file version and the name and version in the
    /// diagnostics text.
    /// </summary>
    private readonly Type _executingDllType;
    /// <summary>
    /// Holds the XApiKey that IsAuthenticated compares against the request header.
    /// </summary>
    protected ApiConnection _apiConnection;

    /// <summary>
    /// Only stores the references it is given; settings is also handed on to the logger base by
    /// ref.
    /// </summary>
    public ServiceApiBase(string version, ref ApiConnection apiConnection, string currentUser,
        ref IServiceSettings settings, Type executingDllType) : base(ref settings)
    {
        _version = version;
        _apiConnection = apiConnection;
        _currentUser = currentUser;
        _settings = settings;
        _executingDllType = executingDllType;
    }

    /// <summary>
    /// Each derived service supplies its own list of actions, optionally narrowed by filter.
    /// </summary>
    public abstract ApiCollection Actions(string filter = "");

    public abstract ApiCollection Configuration();

    /// <summary>
    /// Receives the configuration as a string; how it is parsed and stored is left to the derived
    /// service.
    /// </summary>
    public abstract ApiCollection SaveConfiguration(string configuration);

    /// <summary>
    ///     Service will return true if the service is alive.
    /// </summary>
    /// <returns></returns>
    public bool IsAlive()
    {
        // Answers true whenever the call reaches it, without checking the API key.
        return true;
    }

    /// <summary>
    ///     Get service information
    /// </summary>
    /// <returns></returns>
    public virtual ApiCollection Information()
    {
        try
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            // The full request URI, query string included, is the cache key, so each distinct URI
            // is cached separately.
            var resourcePath = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri.ToString();

            var cacheHelper = new Cache();

            // A cache miss gives null and triggers the full lookup below; a hit skips the lookup
            // until DefaultCacheTime expires.
            var information = (Information) cacheHelper.Get(resourcePath);

            if (information == null)
            {
                information = new Information
                {
                    Type = ArtifactType.Service,
                    Version = _version,
                    Properties = new Dictionary<string, string>()
                };

                try
                {
                    // Keys are the names returned in Properties and values are the Win32_Service
                    // property names queried through WMI.
                    var getProperties = new Dictionary<string, string>
                    {
                        {"ServiceName", "Name"},
                        {"DisplayName", "DisplayName"},
                        {"ServiceAccount", "StartName"},
                        {"PathName", "PathName"}
                    };


                    // When the process is not running as a Windows service, the query finds
                    // nothing, so only the fallbacks below fill the properties.
                    foreach (var property in GetServiceInfoByPropertyName(getProperties))
                        if (property.Key == "PathName")
                            try
                            {
                                // Strips surrounding quotes and spaces so that a quoted path such
                                // as "C:\Svc\app.exe" yields the directory C:\Svc.
                                var result = property.Value.Trim('\"', ' ');
                                information.Properties.Add("InstallationPath", Path.GetDirectoryName(result));
                            }
                            catch (Exception e)
                            {
                                // Path.GetDirectoryName throws on characters it rejects; the raw
                                // PathName is kept so InstallationPath is still present.
                                information.Properties.Add("InstallationPath", property.Value);
                                LogWarning("The InstallationPath might mismatch, value: " + property.Value, e);
                            }
                        else
                            information.Properties.Add(property.Key, property.Value);
                }
                catch (Exception ex)
                {
                    // A failed lookup, including a duplicate key thrown from the lookup, leaves
                    // whatever was added so far and falls through to the defaults.
                    LogError("Could not get service information Exception: ", ex);
                }

                if (!information.Properties.ContainsKey("InstallationPath"))
                {
                    // Fallback: the directory of the executing assembly, with its file URI turned
                    // into a local path.
                    var dir = Assembly.GetExecutingAssembly().CodeBase;
                    dir = new Uri(dir).LocalPath;
                    information.Properties.Add("InstallationPath", Path.GetDirectoryName(dir));
                }

                if (!information.Properties.ContainsKey("ServiceAccount"))
                    information.Properties.Add("ServiceAccount", _currentUser);

                information.Properties.Add("MachineName", Environment.MachineName);

                // Reads the file version resource of the derived service's assembly, not of this
                // library.
                var versionInfo = FileVersionInfo.GetVersionInfo(_executingDllType.Assembly.Location);
                information.Properties.Add("BuildInformation", versionInfo.ProductVersion);

                // Add to Cache
                cacheHelper.Add(resourcePath, information, CachePriority.Default,
                    _settings.DefaultCacheTime);
            }

            var collection = CreateCollection_SingleOk(information);
            return Response_Ok_WithEtag(collection);
        }
        catch (Exception ex)
        {
            // Only the exception message reaches the client here, unlike Response_Exception, which
            // also appends inner messages.
            return Response_InternalServerError("500", "Error while collecting information", ex.Message);
        }
    }


    /// <summary>
    /// Wraps one object as the Data of a single Item; the caller still has to pass the result to a
    /// Response_ helper to set Href, Version and status.
    /// </summary>
    public Collection CreateCollection_SingleOk(object obj)
    {
        return new Collection
        {
            Items = new List<Item>
            {
                new()
                {
                    Data = obj
                }
            }
        };
    }

    /// <summary>
    /// Each element gets its own Item, in list order; an empty list gives an empty Items list.
    /// </summary>
    public Collection CreateCollection_MultipleOk<T>(List<T> objects)
    {
        var returnCollection = new Collection
        {
            Items = new List<Item>()
        };

        foreach (var t in objects)
        {
            var obj = t as object;

            returnCollection.Items.Add(new Item
            {
                Data = obj
            });
        }

        return returnCollection;
    }

    /// <summary>
    ///     Download diagnostics information as a zip file
    /// </summary>
    /// <returns></returns>
    public ApiCollection DiagnosticsDownload()
    {
        try
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            var diagFileName = "Gallerel.diagnostic.log.json";
            // Plain text that is passed into the zip along with the contents of the base
            // directory.
            var supportContent = new StringBuilder();
            supportContent.AppendLine(
                "The Gallerel diagnostics files contain vital information to help solve problems. Please attach this file when in contact with the support at: support@product.example");
            supportContent.AppendLine();
            supportContent.AppendLine("Assembly Information");
            supportContent.AppendLine("Name: " + _executingDllType.Assembly.GetName().Name);
            supportContent.AppendLine($"Version: {_executingDllType.Assembly.GetName().Version}");
            supportContent.AppendLine();
            supportContent.AppendLine($"File generation time: {DateTimeOffset.Now}");


            // The application's base directory is what GenerateZipAsStream packs, together with
            // the support text.
            var filePath = AppDomain.CurrentDomain.BaseDirectory;
            byte[] fileStream;
            // The generated stream goes through Streams.Compress, and ToArray copies the result so
            // the stream can be disposed before the response is built.
            using (var output =
                   Streams.Compress(FileHelper.GenerateZipAsStream(@filePath, supportContent.ToString())))
            {
                fileStream = output.ToArray();
            }

            // Name gets the .zip suffix, and Size is the byte count after compression.
            var transferFile = new Transfer
            {
                Name = diagFileName + ".zip",
                ContentType = "application/octet-stream",
                Size = fileStream.Length,
                Content = fileStream,
                Format = FileFormat.Zip
            };
            return Response_Ok_WithEtag(CreateCollection_SingleOk(transferFile));
        }
        catch (Exception ex)
        {
            // Errors go through Response_Exception, so inner exception messages and any
            // SqlException number reach the client.
            return Response_Exception(ex, "Error while collecting diagnostic files");
        }
    }

    /// <summary>
    ///     Search diagnostics log
    /// </summary>
    /// <param name="page"></param>
    /// <param name="numberOfItems"></param>
    /// <param name="level"></param>
    /// <param name="fromDate"></param>
    /// <param name="toDate"></param>
    /// <param name="filter"></param>
    /// <returns></returns>
    public ApiCollection DiagnosticsSearch(int page = 1, int numberOfItems = 25, int level = -1,
        string fromDate = "", string toDate = "", string filter = "")
    {
        try
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            LogLevel? logLevel = null;

            // The default of -1, or any negative value, means no level filter; any value of 0 or
            // more is cast to LogLevel without a range check.
            if (level >= 0)
            {
                logLevel = (LogLevel) level;
            }

            // Zero is treated as not given: page 0 becomes 1 and a size of 0 becomes 20, which
            // differs from the parameter default of 25.
            if (page == 0) page = 1;
            if (numberOfItems == 0) numberOfItems = 20;

            DateTime? fDate = null;
            DateTime? tDate = null;

            // A date that is blank or fails DateTime.TryParse is dropped without an error, leaving
            // that end of the range open.
            if ((!string.IsNullOrWhiteSpace(fromDate)) && (DateTime.TryParse(fromDate, out var tempFromDate)))
            {
                fDate = tempFromDate;
            }

            if ((!string.IsNullOrWhiteSpace(toDate)) && (DateTime.TryParse(toDate, out var tempToDate)))
            {
                tDate = tempToDate;
            }

            // Passes the paging, level, date range and text filter to GetLog; the list it returns
            // becomes one Item per log message.
            var logMessages = GetLog(page, numberOfItems, logLevel, fDate, tDate, filter);


            return Response_Ok_WithEtag(CreateCollection_MultipleOk(logMessages));
        }
        catch (Exception ex)
        {
            return Response_InternalServerError("500", "Error while collecting information", ex.Message);
        }
    }

    /// <summary>
    /// Any exception, such as a missing request context or a null connection, yields false rather
    /// than an error response.
    /// </summary>
    protected bool IsAuthenticated()
    {
        try
        {
            var incomingRequest = WebOperationContext.Current.IncomingRequest;
            var headers = incomingRequest.Headers;
            // Header X-ApiKey
            var xApiKey = headers.Get("X-ApiKey");

            // A request without the header gets null and is refused before any comparison.
            if (xApiKey != null && KeysMatch(_apiConnection.XApiKey, xApiKey))
            {
                return true;
            }

            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Combines the length difference with the XOR of every byte pair up to the shorter length, so
    /// the loop never stops early on a mismatch. For example, "abc" against "abd" leaves 0x63 ^
    /// 0x64 = 0x07, and "ab" against "abc" leaves 2 ^ 3 = 1; either one returns false.
    /// </summary>
    private static bool KeysMatch(string expected, string actual)
    {
        // A null on either side never matches, so an unset expected key rejects every request.
        if (expected == null || actual == null)
        {
            return false;
        }

        var expectedBytes = Encoding.UTF8.GetBytes(expected);
        var actualBytes = Encoding.UTF8.GetBytes(actual);
        var difference = expectedBytes.Length ^ actualBytes.Length;
        for (var i = 0; i < expectedBytes.Length && i < actualBytes.Length; i++)
        {
            difference |= expectedBytes[i] ^ actualBytes[i];
        }

        return difference == 0;
    }



    /// <summary>
    /// Clears ProtectedValues on the caller's own model before writing, then overwrites the file
    /// named by the SettingsFile app setting.
    /// </summary>
    public static void WriteToSettingsFileJson<T>(T settingsModel)
    {
        if (settingsModel is IProtectedModel settingsModelWithProtection)
        {
            settingsModelWithProtection.ProtectedValues = null;
        }

        var filePath = ConfigurationManager.AppSettings["SettingsFile"];
        using (var streamWriter = File.CreateText(filePath))
        {
            WriteSettings(streamWriter, settingsModel);
        }
    }

    /// <summary>
    /// Writes with ProtectedStringConverterSettings.All, while the public ReadSettings reads with
    /// None.
    /// </summary>
    public static void WriteSettings<T>(StreamWriter streamWriter, T settingsModel, Formatting? formatting = null)
    {
        WriteSettings(streamWriter, settingsModel, formatting, ProtectedStringConverterSettings.All);
    }

    internal static void WriteSettings<T>(StreamWriter streamWriter, T settingsModel, Formatting? formatting,
        ProtectedStringConverterSettings settings)
    {
        // Indented is used when the caller gives no formatting.
        if (formatting == null)
            formatting = Formatting.Indented;

        // Disposing the JsonTextWriter also closes the stream writer passed in, because
        // CloseOutput is left at its default.
        using (var jsonWriter = new JsonTextWriter(streamWriter))
        {
            jsonWriter.Formatting = formatting.Value;
            var serializer = new JsonSerializer();
            // A model that implements IProtectedModel is also passed to the converter, so the
            // converter can work with that model's protected values.
            if (settingsModel is IProtectedModel)
            {
                serializer.Converters.Add(new ProtectedStringConverter(settings, (IProtectedModel) (object) settingsModel));
            }
            else
            {
                serializer.Converters.Add(new ProtectedStringConverter(settings));
            }

            serializer.Serialize(jsonWriter, settingsModel);

        }
    }

    /// <summary>
    /// The file path comes from the SettingsFile app setting, and the file is read with
    /// ProtectedStringConverterSettings.None.
    /// </summary>
    public static T ReadFromSettingsFileJson<T>()
    {
        var filePath = ConfigurationManager.AppSettings["SettingsFile"];

        T settingsModel;
        using (var streamReader = new StreamReader(filePath))
        {
            settingsModel = ReadSettings<T>(streamReader);
        }

        return settingsModel;
    }

    public static T ReadSettings<T>(StreamReader streamReader)
    {
        return ReadSettings<T>(streamReader, ProtectedStringConverterSettings.None);
    }

    internal static T ReadSettings<T>(StreamReader streamReader, ProtectedStringConverterSettings settings,
        ProtectedModelReplacementDictionary replacementDictionary = null)
    {
        T settingsModel;

        using (JsonReader reader = new JsonTextReader(streamReader))
        {
            var serializer = new JsonSerializer();
            // Only CurrentVersionSerialization uses the replacement dictionary; every other
            // setting is passed to the converter directly, and the dictionary is ignored.
            if (settings == ProtectedStringConverterSettings.CurrentVersionSerialization)
            {
                serializer.Converters.Add(new ProtectedStringConverter(replacementDictionary));
            }
            else
            {
                serializer.Converters.Add(new ProtectedStringConverter(settings));
            }

            settingsModel = serializer.Deserialize<T>(reader);
        }

        return settingsModel;
    }

    /// <summary>
    /// Returns the settings file as raw text, without JSON parsing or converters.
    /// </summary>
    protected static string ReadFromSettingsFile()
    {
        var filePath = ConfigurationManager.AppSettings["SettingsFile"];
        string settingsString;

        using (var streamReader = new StreamReader(filePath))
        {
            settingsString = streamReader.ReadToEnd();
            streamReader.Close();
        }

        return settingsString;
    }


    /// <summary>
    /// Creates an Ok 200 response for Collection+JSON document. 
    /// This is the preferred response format.
    /// </summary>
    /// <param name="collection"></param>
    /// <returns></returns>
    public ApiCollection Response_Ok(Collection collection)
    {
        // Unlike Response_Ok_WithEtag, this sets no ETag header and always answers 200 with the
        // body.
        var context = WebOperationContext.Current;

        // Fill in common Collection info
        collection.Version = _version;
        collection.Href = context.IncomingRequest.UriTemplateMatch.RequestUri;

        ApiCollection wcfCollection = new ApiCollection
        {
            Collection = collection
        };

        var outgoing = context.OutgoingResponse;
        outgoing.StatusDescription = null;

        outgoing.ContentType = "application/json";
        outgoing.StatusCode = HttpStatusCode.OK;

        return wcfCollection;
    }

    /// <summary>
    /// Creates an Ok 200 response for Collection+JSON document. 
    /// This is the preferred response format.
    /// Handles ETag header.
    /// </summary>
    /// <param name="collection"></param>
    /// <returns></returns>
    public ApiCollection Response_Ok_WithEtag(Collection collection)
    {
        var context = WebOperationContext.Current;

        // Fill in common Collection info
        collection.Version = _version;
        // Href and Version are set before the ETag is computed, so the tag depends on them as well
        // as on the items.
        collection.Href = context.IncomingRequest.UriTemplateMatch.RequestUri;

        ApiCollection wcfCollection = new ApiCollection
        {
            Collection = collection
        };

        // Read ETag from client 
        var eTagFromRequest = context.IncomingRequest.Headers.Get("If-None-Match");

        // Create a ETag for the response object
        var eTag = ETagCreator.CreateETag(wcfCollection);

        var outgoing = context.OutgoingResponse;
        outgoing.StatusDescription = null;


        // Exact string equality with If-None-Match is required; a header with several tags or a
        // weak tag counts as a mismatch and gets a full 200.
        if (!string.IsNullOrEmpty(eTagFromRequest) && (eTag == eTagFromRequest))
        {
            outgoing.Headers.Add("ETag", eTag);
            outgoing.ContentType = "application/json";
            outgoing.StatusCode = HttpStatusCode.NotModified;

            // On 304 the method returns null, and only the ETag header goes back to the client.
            return null;
        }


        outgoing.Headers.Add("ETag", eTag);
        outgoing.ContentType = "application/json";
        outgoing.StatusCode = HttpStatusCode.OK;

        return wcfCollection;
    }

    /// <summary>
    /// code and title are replaced only when the exception is exactly SqlException: code becomes
    /// its Number and title the full type name. Subclasses and wrapped SQL errors keep the
    /// defaults.
    /// </summary>
    protected ApiCollection Response_Exception(Exception ex, string title = "Internal Server Error", string code = "500")
    {
        if (ex.GetType() == typeof(SqlException))
        {
            var sqlException = (SqlException) (object) ex;
            code = sqlException.Number.ToString();
            title = sqlException.GetType().ToString();
        }

        var finalMessage = "Exception: '" + ex.Message + "'";

        // Appends every inner message in order, for example "Exception: 'A', InnerException: 'B',
        // InnerException: 'C'".
        var exceptionToCheck = ex;
        while (exceptionToCheck.InnerException != null)
        {
            finalMessage += ", InnerException: '" + exceptionToCheck.InnerException.Message + "'";
            exceptionToCheck = exceptionToCheck.InnerException;
        }

        return Response_InternalServerError(code, title, finalMessage);
    }

    /// <summary>
    /// Shorthand for a 400 with fixed code, title and message; any errors given are added as Items.
    /// </summary>
    protected ApiCollection Response_BadRequest(List<Error> errors = null) => Response_BadRequest("400", "Bad Request", "The required parameters must be set!", errors);

    protected ApiCollection Response_BadRequest(string code, string title, string message, List<Error> errors = null)
    {
        var badRequestCollection = new ApiCollection
        {
            Collection = new Collection
            {
                Error = new Error
                {
                    Code = code,
                    Title = title,
                    Message = message
                },
                Items = new List<Item>()
            }
        };

        // Each Error becomes a separate Item after the main Error, so a client sees the summary
        // and the details.
        if (errors != null)
            foreach (var error in errors)
                badRequestCollection.Collection.Items.Add(new Item {Data = error});

        return CollectionResponseError(HttpStatusCode.BadRequest, badRequestCollection);
    }

    protected ApiCollection Response_NotFound(string code, string title, string message, List<Error> errors = null)
    {
        var notFoundCollection = new ApiCollection
        {
            Collection = new Collection
            {
                Error = new Error
                {
                    Code = code,
                    Title = title,
                    Message = message
                },
                Items = new List<Item>()
            }
        };

        if (errors != null)
            foreach (var error in errors)
                notFoundCollection.Collection.Items.Add(new Item {Data = error});

        return CollectionResponseError(HttpStatusCode.NotFound, notFoundCollection);
    }

    /// <summary>
    /// The loaded template becomes the only entry in the template data, and the response then goes
    /// through the ETag check like any other 200.
    /// </summary>
    protected ApiCollection Response_Ok_WithTemplate(Collection collection, string templateName)
    {
        var template = new Template
        {
            data = new List<object> {FileHelper.LoadTemplate(templateName)}
        };

        collection.Template = template;

        return Response_Ok_WithEtag(collection);
    }

    protected ApiCollection Response_InternalServerError(string code, string title, string message,
        List<Error> errors = null)
    {
        var internalServerCollection = new ApiCollection
        {
            Collection = new Collection
            {
                Error = new Error
                {
                    Code = code,
                    Title = title,
                    Message = message
                },
                Items = new List<Item>()
            }
        };

        if (errors != null)
            foreach (var error in errors)
                internalServerCollection.Collection.Items.Add(new Item {Data = error});

        return CollectionResponseError(HttpStatusCode.InternalServerError, internalServerCollection);
    }

    protected ApiCollection Response_Unauthorized()
    {
        // Unlike the other error builders, this one leaves Items unset and sends fixed text.
        var internalServerCollection = new ApiCollection
        {
            Collection = new Collection
            {
                Error = new Error
                {
                    Code = "401",
                    Title = "Unauthorized",
                    Message = "You are not authorized to use this service"
                }
            }
        };

        return CollectionResponseError(HttpStatusCode.Unauthorized, internalServerCollection);
    }

    protected ApiCollection Response_NotImplemented()
    {
        // Passing null skips the Href and Version step, so the response has status 501 and no
        // body.
        return CollectionResponseError(HttpStatusCode.NotImplemented, null);
    }

    protected ApiCollection Response_NotImplemented(string code, string title, string message,
        List<Error> errors = null)
    {
        var notImplementedCollection = new ApiCollection
        {
            Collection = new Collection
            {
                Error = new Error
                {
                    Code = code,
                    Title = title,
                    Message = message
                },
                Items = new List<Item>()
            }
        };

        if (errors != null)
            foreach (var error in errors)
                notImplementedCollection.Collection.Items.Add(new Item {Data = error});

        return CollectionResponseError(HttpStatusCode.NotImplemented, notImplementedCollection);
    }



    /// <summary>
    /// Creates an Ok 200 response for Manage Api v2. Handles ETag header.
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public Source Source_Ok_WithEtag(Source source)
    {
        // Fill in common info
        source.Version = _version;
        // These four fields are set before hashing, so the ETag changes with the server,
        // environment or agent type as well as with the content.
        source.Server = Environment.MachineName;
        source.Environment = _settings.Environment;
        source.AgentType = _settings.ServiceName;

        var context = WebOperationContext.Current;
        // Read ETag from client
        var eTagFromRequest = context.IncomingRequest.Headers.Get("If-None-Match");
        
        // Create a ETag for the response object
        var eTag = ETagCreator.CreateETag(source);

        var outgoing = context.OutgoingResponse;
        outgoing.StatusDescription = null;
        
        // Same exact-match rule as Response_Ok_WithEtag; on a match the body is null and the
        // status is 304.
        if (!string.IsNullOrEmpty(eTagFromRequest) && (eTag == eTagFromRequest))
        {
            outgoing.Headers.Add("ETag", eTag);
            outgoing.ContentType = "application/json";
            outgoing.StatusCode = HttpStatusCode.NotModified;

            return null;
        }

        outgoing.Headers.Add("ETag", eTag);
        outgoing.ContentType = "application/json";
        outgoing.StatusCode = HttpStatusCode.OK;

        return source;
    }


    /// <summary>
    /// Sets 401 and returns null, so the client gets the status without a body.
    /// </summary>
    protected Source Source_Unauthorized()
    {
        var outgoing = WebOperationContext.Current.OutgoingResponse;
        outgoing.StatusDescription = null;

        outgoing.StatusCode = HttpStatusCode.Unauthorized;
        outgoing.ContentType = "application/json";

        return null;
    }

    /// <summary>
    /// Replaces the whole connectionStrings section with the given list, so any entry left out of
    /// the list is removed.
    /// </summary>
    protected static void SetConnectionStrings(List<ConnectionStringSettings> connectionStrings)
    {
        // Open the root configuration file
        var myConfigFile = System.Configuration.ConfigurationManager.OpenExeConfiguration(
            System.Configuration.ConfigurationUserLevel.None);
        var
            myConfiguredSection =
                (System.Configuration.ConnectionStringsSection) myConfigFile
                    .GetSection("connectionStrings");

        myConfiguredSection.ConnectionStrings.Clear();
        foreach (var connectionString in connectionStrings)
        {
            myConfiguredSection.ConnectionStrings.Add(connectionString);
        }

        // ForceSaveAll is true, so the file is written even when no change is detected, and
        // RefreshSection makes the next read through ConfigurationManager see the new values.
        myConfigFile.Save(ConfigurationSaveMode.Minimal, true);
        ConfigurationManager.RefreshSection("connectionStrings");
    }

    protected static void SetConnectionString(string key, string value)
    {
        // Open the root configuration file
        var myConfigFile = System.Configuration.ConfigurationManager.OpenExeConfiguration(
            System.Configuration.ConfigurationUserLevel.None);
        var
            myConfiguredSection =
                (System.Configuration.ConnectionStringsSection) myConfigFile
                    .GetSection("connectionStrings");

        // The key must already exist in the section, unlike SetAppSetting, which adds a key that
        // is missing.
        myConfiguredSection.ConnectionStrings[key].ConnectionString = value;
        myConfigFile.Save(ConfigurationSaveMode.Minimal, true);
        ConfigurationManager.RefreshSection("connectionStrings");
    }

    protected static void SetAppSetting(string key, string value)
    {
        // Open the root configuration file
        var myConfigFile = System.Configuration.ConfigurationManager.OpenExeConfiguration(
            System.Configuration.ConfigurationUserLevel.None);

        // Updates the value when the key exists and adds it otherwise, so repeated calls never
        // create duplicate keys.
        if (myConfigFile.AppSettings.Settings.AllKeys.Contains(key))
            myConfigFile.AppSettings.Settings[key].Value = value;
        else
            myConfigFile.AppSettings.Settings.Add(key, value);

        myConfigFile.Save(ConfigurationSaveMode.Minimal, true);

        ConfigurationManager.RefreshSection("appSettings");
    }

    /// <summary>
    /// Every error builder ends here; Href and Version are only set when a collection exists,
    /// because a null body has nowhere to hold them.
    /// </summary>
    private ApiCollection CollectionResponseError(HttpStatusCode errorCode, ApiCollection apiCollection)
    {
        var outgoing = WebOperationContext.Current.OutgoingResponse;
        outgoing.StatusDescription = null;
        outgoing.StatusCode = errorCode;
        outgoing.ContentType = "application/json";

        if ((apiCollection != null) && (apiCollection.Collection != null))
        {
            apiCollection.Collection.Href = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri;
            apiCollection.Collection.Version = _version;
        }

        return apiCollection;
    }

    private Dictionary<string, string> GetServiceInfoByPropertyName(Dictionary<string, string> getProperties)
    {
        var returnProperties = new Dictionary<string, string>();

        // Looks up the Win32_Service entries whose ProcessId is the current process, so the result
        // describes the running service itself.
        var query = "SELECT * FROM Win32_Service where ProcessId = " + Process.GetCurrentProcess().Id;
        using (var searcher = new ManagementObjectSearcher(query))
        {
            foreach (ManagementObject service in searcher.Get())
            {
                // A WMI property is kept only when it is one of the requested names, and it is
                // stored under the matching key, for example StartName under ServiceAccount.
                foreach (var prop in service.Properties)
                    if (getProperties.Any(p => p.Value == prop.Name))
                    {
                        var propertyName = getProperties.Where(p => p.Value == prop.Name).Single().Key;
                        // Add throws when a second matching service repeats a key, and the
                        // caller's catch then handles it.
                        returnProperties.Add(propertyName, prop.Value.ToString());
                    }
            }
        }

        return returnProperties;
    }


    protected bool IsServerAvailableUsingPing(string serverName)
    {
        try
        {
            PingReply reply;
            using (var pingSender = new Ping())
            {
                // Waits at most 1500 ms for the reply; a timeout gives a non-success status and so
                // false.
                reply = pingSender.Send(serverName, 1500);
            }

            return reply.Status == IPStatus.Success;
        }
        catch
        {
            // Errors such as a name that cannot be resolved also count as unavailable.
            return false;
        }
    }

    /// <summary>
    /// Decodes the three values in place through UrlEncodedToString, so a null argument comes back
    /// as an empty string.
    /// </summary>
    public void StandardUrlEncoded(ref string resourceName, ref string categoryName, ref string applicationName)
    {
        resourceName = UrlEncodedToString(resourceName);
        categoryName = UrlEncodedToString(categoryName);
        applicationName = UrlEncodedToString(applicationName);
    }

    public static string UrlEncodedToString(string encodedString)
    {
        if (encodedString == null)
        {
            return string.Empty;
        }

        // HttpUtility.UrlDecode() converts all `+` to ` ` (space),
        // converting twice causes: S#ng => S ng must convert to S#ng
        // So in this method `+` is not interpreted as a space:
        return Flurl.Url.Decode(encodedString, false);
    }
}
