/*
 * Exposes authenticated service endpoints that read and save log-agent source records in a
 * database and that query or change IIS on a named server: a connection test, autocomplete
 * searches for sites, virtual directories and application pools, and installing a web application
 * from an uploaded zip file. Each public method checks the API key first, then validates the
 * request and answers bad input with a 400 response. When the request carries an Account, the
 * method validates it and runs the helper call inside an impersonation scope. Site and pool
 * lookups share the `_cache` field, keyed per server. Exceptions are logged and turned into an
 * error response by the base class.
 */
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Windows.Security;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Update.Gallerel.Config;
using Gallerel.Libraries.Models.Update.Types;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Utils;
using LazyCache;
using Microsoft.Web.Administration;
using Gallerel.Service.UpdateService.Contracts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Gallerel.Service.UpdateService;

/// <summary>
/// Class ServiceApi
/// Handles the invoking of the business logics and maps responses from business logic Enums to REST Responses.
/// To map the responses we use common functions in the base class (ServiceApiBase) to create the Response (RESTResponse).
/// </summary>
/// <seealso cref="Gallerel.Libraries.Service.ServiceApiBase" />
/// <seealso cref="Gallerel.Service.UpdateService.Contracts.IUpdateServiceContract" />
public partial class ServiceApi : ServiceApiBase, IUpdateServiceContract
{
  /// <summary>
  /// Gallerel LogAgentSourceGet
  /// </summary>
  public ApiCollection LogAgentSourceGet(LogAgentSource LogAgentSource)
  {
    // Any exception from validation, impersonation or the helper call ends in the catch below, so
    // the caller gets an error collection instead of a thrown exception.
    try
    {
      LogDebug("Start GetLogAgentSource");

      //// Check if the caller has the correct API Key
      if (!IsAuthenticated())
      {
        LogInformation("GetLogAgentSource Response_Unauthorized");
        return Response_Unauthorized();
      }

      // A get needs both Database and LogAgentSourceId; Database is checked first, so a request
      // missing both reports only the Database error.
      if (LogAgentSource.Database == null)
      {
        LogInformation("GetLogAgentSource Response_BadRequest The LogAgentSource parameter 'Database' is missing");
        return Response_BadRequest("400", "Missing parameter", "The LogAgentSource parameter 'Database' must be set!");
      }

      if (LogAgentSource.LogAgentSourceId == null)
      {
        LogInformation("GetLogAgentSource Response_BadRequest The LogAgentSource parameter 'LogAgentSourceId' is missing");
        return Response_BadRequest("400", "Missing parameter", "The LogAgentSource parameter 'LogAgentSourceId' must be set!");
      }

      //Call business logic
      LogAgentSource returnValue;
      // With no Account, the helper runs under the service's own identity, using whatever
      // credentials the connection string from `GetConnectionString` implies.
      if(LogAgentSource.Database.Account == null)
      {
        returnValue = Helpers.LogAgentSourcesHelper.GetValue(LogAgentSource.Database.GetConnectionString(), LogAgentSource);

      }
      else
      {
        // The account is validated before any logon is attempted, and the validator's message is
        // passed back in the 400 response.
        if (!LogAgentSource.Database.Account.IsValid(out var errorMessage))
        {
          return Response_BadRequest("400", "Account is not valid", "The Account is not valid error: '" + errorMessage + "'");
        }

        // Database calls log on with the Interactive logon type, unlike the IIS calls below. The
        // using block disposes the impersonation object whether `GetValue` returns or throws.
        using (Impersonation.WithAccountv2(LogAgentSource.Database.Account.Name, LogAgentSource.Database.Account.Password, Impersonation.LogonTypes.Interactive))
        {
          LogDebug("Run with impersonation as user: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name);

          returnValue = Helpers.LogAgentSourcesHelper.GetValue(LogAgentSource.Database.GetConnectionString(), LogAgentSource);
        }
      }
     
      LogDebug("GetLogAgentSource Response_Ok_WithEtag true");
      // The single record returned by the helper is wrapped as a one-item collection and sent with
      // an ETag.
      return Response_Ok_WithEtag(CreateCollection_SingleOk(returnValue));
    }
    catch (Exception ex)
    {
      LogError("GetLogAgentSource Response_Exception", ex);
      return Response_Exception(ex);
    }
  }

  /// <summary>
  /// Gallerel LogAgentSourceSet
  /// </summary>
  public ApiCollection LogAgentSourceSet(LogAgentSource LogAgentSource)
  {
    try
    {
      LogDebug("Start GetLogAgentSource");

      //// Check if the caller has the correct API Key
      if (!IsAuthenticated())
      {
        LogInformation("GetLogAgentSource Response_Unauthorized");
        return Response_Unauthorized();
      }

      // Unlike the get, a save requires only Database, because the whole record is handed to
      // `Save` and the saved record is returned.
      if (LogAgentSource.Database == null)
      {
        LogInformation("GetLogAgentSource Response_BadRequest The LogAgentSource parameter 'Database' is missing");
        return Response_BadRequest("400", "Missing parameter", "The LogAgentSource parameter 'Database' must be set!");
      }

      //Call business logic
      LogAgentSource returnValue;
      // Same identity choice as the get: service identity without an Account, impersonated
      // Interactive logon with one.
      if (LogAgentSource.Database.Account == null)
      {
        returnValue = Helpers.LogAgentSourcesHelper.Save(LogAgentSource.Database.GetConnectionString(), LogAgentSource);

      }
      else
      {
        if (!LogAgentSource.Database.Account.IsValid(out var errorMessage))
        {
          return Response_BadRequest("400", "Account is not valid", "The Account is not valid error: '" + errorMessage + "'");
        }

        using (Impersonation.WithAccountv2(LogAgentSource.Database.Account.Name, LogAgentSource.Database.Account.Password, Impersonation.LogonTypes.Interactive))
        {
          LogDebug("Run with impersonation as user: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name);

          returnValue = Helpers.LogAgentSourcesHelper.Save(LogAgentSource.Database.GetConnectionString(), LogAgentSource);
        }
      }

      LogDebug("GetLogAgentSource Response_Ok_WithEtag true");
      return Response_Ok_WithEtag(CreateCollection_SingleOk(returnValue));
    }
    catch (Exception ex)
    {
      LogError("GetLogAgentSource Response_Exception", ex);
      return Response_Exception(ex);
    }
  }

  /// <summary>
  /// Gallerel IISTestConnection
  /// </summary>
  public ApiCollection IISTestConnection(WebApplication application)
  {
    try
    {
      LogDebug("Start ServiceServerConnection");

      //// Check if the caller has the correct API Key
      if (!IsAuthenticated())
      {
        LogInformation("ServiceServerConnection Response_Unauthorized");
        return Response_Unauthorized();
      }

      List<Error> errors = new List<Error>();
      // A null application is rejected at once, because every later check reads its properties.
      if (application == null)
      {
        errors.Add(new Error { Title = "Missing parameter 'application'", Message = "The string parameter 'application' must be set" });
        return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
      }

      // Server is the only required field for a connection test; it names the IIS host that
      // `TestConnection` contacts.
      if (string.IsNullOrWhiteSpace(application.Server))
        errors.Add(new Error { Title = "Missing application parameter 'Server'", Message = "The string parameter 'Server' must be set" });

      if (errors.Count > 0)
      {
        return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
      }

      // The account is validated up front, so an invalid account never reaches the logon below.
      if (application.Account != null && !application.Account.IsValid(out var errorMessage))
      {
        return Response_BadRequest("400", "Account is not valid", "The Account is not valid error: '" + errorMessage + "'");
      }

      bool returnValue;
      if (application.Account == null)
      {
        returnValue = Helpers.IISHelper.TestConnection(application);

      }
      else
      {
        // The IIS calls use the NewCredential logon type. Under Windows this keeps the local
        // identity and uses the given credentials only for outgoing network access to the remote
        // server.
        using (Impersonation.WithAccountv2(application.Account.Name, application.Account.Password, Impersonation.LogonTypes.NewCredential))
        {
          LogDebug("Run with impersonation as user: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name);

          returnValue = Helpers.IISHelper.TestConnection(application);
        }
      }

      // Both outcomes return 200: false means the server could not be reached, not that the
      // request was invalid.
      if (returnValue)
      {
        LogDebug("ServiceServerConnection Response_Ok_WithEtag true");
        return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
      }
      else
      {
        LogDebug("ServiceServerConnection Response_Ok_WithEtag false");
        return Response_Ok_WithEtag(CreateCollection_SingleOk(false));
      }
    }
    catch (Exception ex)
    {
      LogError("ServiceServerConnection Response_Exception", ex);
      return Response_Exception(ex);
    }
  }

  /// <summary>
  /// Gallerel WebApplicationSearchSite
  /// </summary>
  public ApiCollection WebApplicationSearchSite(WebApplication application)
  {
    try
    {
      LogDebug("Start WebApplicationSearchSite");

      //// Check if the caller has the correct API Key
      if (!IsAuthenticated())
      {
        LogInformation("WebApplicationSearchSite Response_Unauthorized");
        return Response_Unauthorized();
      }

      List<Error> errors = new List<Error>();
      if (application == null)
      {
        errors.Add(new Error { Title = "Missing parameter 'application'", Message = "The string parameter 'application' must be set" });
        return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
      }

      if (string.IsNullOrWhiteSpace(application.Server))
        errors.Add(new Error { Title = "Missing application parameter 'Server'", Message = "The string parameter 'Server' must be set" });
      // A site search needs a non-blank WebSite.Name, which `GetWebSites` uses as its prefix
      // filter.
      if (application.WebSite == null || string.IsNullOrWhiteSpace(application.WebSite.Name))
        errors.Add(new Error { Title = "Missing application parameter 'WebSite.Name'", Message = "The string parameter 'WebSite.Name' must be set" });

      if (errors.Count > 0)
      {
        return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
      }

      if (application.Account != null && !application.Account.IsValid(out var errorMessage))
      {
        return Response_BadRequest("400", "Account is not valid", "The Account is not valid error: '" + errorMessage + "'");
      }
      
      //Call business logic
      ApiCollection returnValue;
      if (application.Account == null)
      {
        // `GetWebSites` builds the complete response, including the ETag, so this method only
        // returns it.
        returnValue = GetWebSites(application);

      }
      else
      {
        using (Impersonation.WithAccountv2(application.Account.Name, application.Account.Password, Impersonation.LogonTypes.NewCredential))
        {
          LogDebug("Run with impersonation as user: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name);

          returnValue = GetWebSites(application);
        }
      }

      // Either branch has already produced a full response collection.
      return returnValue;
    }
    catch (Exception ex)
    {
      LogError("WebApplicationSearchSite Response_Exception", ex);
      return Response_Exception(ex);
    }
  }
  
  /// <summary>
  /// Builds autocomplete items for the IIS sites on `application.Server` whose names match
  /// `application.WebSite.Name`, and returns them as a 200 response with an ETag.
  /// </summary>
  private ApiCollection GetWebSites(WebApplication application)
  {
    Collection collection = new Collection { Items = new List<Item>() };

    // Sites are cached per server for 10 seconds with an absolute expiry. For server "web01" the
    // key is "GallerelUpdateServiceGetAllWebSites" + "web01", so repeated searches within 10
    // seconds reuse one list.
    var allWebSites = _cache.GetOrAdd("GallerelUpdateServiceGetAllWebSites" + application.Server, () => new IISAdministration().GetAllWebSites(application.Server), DateTimeOffset.Now.AddSeconds(10));


    foreach (var site in allWebSites)
    {
      // Names of two or more characters filter by case-sensitive prefix. A one-character name such
      // as "D" returns every site, while "De" keeps only sites starting with "De".
      if (application.WebSite.Name.Length >= 2)
      {
        if (site.Name.StartsWith(application.WebSite.Name) == false)
          continue;
      }

      // Bindings are joined as "information(protocol);". A binding "*:80:" over http gives
      // "*:80:(http);".
      string bindings = string.Empty;
      foreach (var binding in site.Bindings)
      {
        bindings += binding.BindingInformation + "(" + binding.Protocol + ");";
      }

      // Create Item to be used in AutoComplete
      Item item = new Item
      {
        Data = new Gallerel.Libraries.Models.Update.AutocompleteInformation
        {
          Value = site.Name,
          Description = $"Id: {site.Id}\r\nBindings: {bindings}\r\nNumber of Web Applications: {site.Applications.Count}"
        }
      };

      // Each item's Value is the site name. Its Description lists the site id, the joined bindings
      // and the number of applications in the site.
      collection.Items.Add(item);
    }

    LogDebug("WebApplicationSearchSite Response_Ok_WithEtag");
    var returnValue = Response_Ok_WithEtag(collection);
    return returnValue;
  }

  /// <summary>
  /// Gallerel WebApplicationSearchVirtualPath
  /// </summary>
  public ApiCollection WebApplicationSearchVirtualPath(WebApplication application)
  {
    try
    {
      LogDebug("Start WebApplicationSearchSite");

      //// Check if the caller has the correct API Key
      if (!IsAuthenticated())
      {
        LogInformation("WebApplicationSearchSite Response_Unauthorized");
        return Response_Unauthorized();
      }

      List<Error> errors = new List<Error>();
      if (application == null)
      {
        errors.Add(new Error { Title = "Missing parameter 'application'", Message = "The string parameter 'application' must be set" });
        return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
      }

      if (string.IsNullOrWhiteSpace(application.Server))
        errors.Add(new Error { Title = "Missing application parameter 'Server'", Message = "The string parameter 'Server' must be set" });
      // WebSite.Name is required here because `GetVirtualPaths` opens the root application of that
      // site.
      if (application.WebSite == null || string.IsNullOrWhiteSpace(application.WebSite.Name))
        errors.Add(new Error { Title = "Missing application parameter 'WebSite.Name'", Message = "The string parameter 'WebSite.Name' must be set" });

      if (errors.Count > 0)
      {
        return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
      }

      if (application.Account != null && !application.Account.IsValid(out var errorMessage))
      {
        return Response_BadRequest("400", "Account is not valid", "The Account is not valid error: '" + errorMessage + "'");
      }

      ApiCollection returnValue;
      if (application.Account == null)
      {
        returnValue = GetVirtualPaths(application);

      }
      else
      {
        using (Impersonation.WithAccountv2(application.Account.Name, application.Account.Password, Impersonation.LogonTypes.NewCredential))
        {
          LogDebug("Run with impersonation as user: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name);

          returnValue = GetVirtualPaths(application);
        }
      }

      return returnValue;
    }
    catch (Exception ex)
    {
      LogError("WebApplicationSearchSite Response_Exception", ex);
      return Response_Exception(ex);
    }
  }

  /// <summary>
  /// Lists the virtual directories of the root application "/" of the named site. Unlike the site
  /// and pool searches, it reads IIS on every call without the cache.
  /// </summary>
  private ApiCollection GetVirtualPaths(WebApplication application)
  {
    Collection collection = new Collection { Items = new List<Item>() };

    var iIS = new IISAdministration();
    var site = iIS.GetWebSiteApplication(application.WebSite.Name, "/", application.Server);


    foreach (var webDirectory in site.VirtualDirectories)
    {
      // A VirtualPath of two or more characters keeps only directories whose path starts with it,
      // so "/ap" keeps "/app" and "/api". A null or one-character VirtualPath, such as "/", keeps
      // them all.
      if (application.VirtualPath != null && application.VirtualPath.Length >= 2)
      {
        if (webDirectory.Path.IndexOf(application.VirtualPath) != 0)
          continue;
      }

      // Create Item to be used in AutoComplete
      Item item = new Item
      {
        Data = new Gallerel.Libraries.Models.Update.AutocompleteInformation
        {
          Value = webDirectory.Path,
          Description = "PhysicalPath: " + webDirectory.PhysicalPath
        }
      };

      // The list is re-sorted by Value after each item is added, so it ends up in ascending order.
      // `string.CompareTo` compares using the current culture.
      collection.Items.Add(item);

      // Sort items
      collection.Items.Sort(
   delegate (Item itm1, Item itm2)
   {
     return ((Gallerel.Libraries.Models.Update.AutocompleteInformation)itm1.Data).Value.CompareTo(((Gallerel.Libraries.Models.Update.AutocompleteInformation)itm2.Data).Value);
   }
);
    }

    LogDebug("WebApplicationSearchSite Response_Ok_WithEtag");
    var returnValue = Response_Ok_WithEtag(collection);
    return returnValue;
  }

  /// <summary>
  /// Gallerel WebApplicationSearchApplicationPool
  /// </summary>
  public ApiCollection WebApplicationSearchApplicationPool(WebApplication application)
  {
    try
    {
      LogDebug("Start WebApplicationSearchApplicationPool");

      //// Check if the caller has the correct API Key
      if (!IsAuthenticated())
      {
        LogInformation("WebApplicationSearchApplicationPool Response_Unauthorized");
        return Response_Unauthorized();
      }

      List<Error> errors = new List<Error>();
      if (application == null)
      {
        errors.Add(new Error { Title = "Missing parameter 'application'", Message = "The string parameter 'application' must be set" });
        return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
      }

      if (string.IsNullOrWhiteSpace(application.Server))
        errors.Add(new Error { Title = "Missing application parameter 'Server'", Message = "The string parameter 'Server' must be set" });
      // A pool search needs a non-blank ApplicationPool.Name, which `GetApplicationPools` uses as
      // its filter.
      if (application.ApplicationPool == null || string.IsNullOrWhiteSpace(application.ApplicationPool.Name))
        errors.Add(new Error { Title = "Missing application parameter 'WebSite.Name'", Message = "The string parameter 'WebSite.Name' must be set" });

      if (errors.Count > 0)
      {
        return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
      }

      if (application.Account != null && !application.Account.IsValid(out var errorMessage))
      {
        return Response_BadRequest("400", "Account is not valid", "The Account is not valid error: '" + errorMessage + "'");
      }

      //Call business logic
      ApiCollection returnValue;
      if (application.Account == null)
      {
        returnValue = GetApplicationPools(application);

      }
      else
      {
        using (Impersonation.WithAccountv2(application.Account.Name, application.Account.Password, Impersonation.LogonTypes.NewCredential))
        {
          LogDebug("Run with impersonation as user: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name);

          returnValue = GetApplicationPools(application);
        }
      }

      return returnValue; 
    }
    catch (Exception ex)
    {
      LogError("WebApplicationSearchApplicationPool Response_Exception", ex);
      return Response_Exception(ex);
    }
  }

  /// <summary>
  /// Builds autocomplete items for the application pools on `application.Server` whose names
  /// contain `application.ApplicationPool.Name`. It repeats the API key check before reading IIS.
  /// </summary>
  private ApiCollection GetApplicationPools(WebApplication application)
  {
    LogDebug("Start GetApplicationPools");

    //// Check if the caller has the correct API Key
    if (!IsAuthenticated())
    {
      LogInformation("WebApplicationSearchApplicationPool Response_Unauthorized");
      return Response_Unauthorized();
    }


    Collection collection = new Collection { Items = new List<Item>() };


    // Pools are cached per server for 10 seconds, under a different key prefix from the site list,
    // so the two caches never collide.
    var allApplicationPools = _cache.GetOrAdd("GallerelUpdateServiceGetApplicationPools" + application.Server, () => new IISAdministration().GetApplicationPools(application.Server), DateTimeOffset.Now.AddSeconds(10));
    foreach (var applicationPool in allApplicationPools)
    {
      // For names of two or more characters, matching is a case-insensitive substring test done by
      // lower-casing both names. "def" therefore matches "DefaultAppPool".
      if (application.ApplicationPool.Name.Length >= 2)
      {
        if (applicationPool.Name.ToLower().IndexOf(application.ApplicationPool.Name.ToLower()) < 0)
          continue;
      }

      // Create Item to be used in AutoComplete
      Item item = new Item
      {
        Data = new Gallerel.Libraries.Models.Update.AutocompleteInformation
        {
          Value = applicationPool.Name,
          Description = "Status: " + applicationPool.State.ToString() +
                        "\r\nManagedPipelineMode: " + applicationPool.ManagedPipelineMode.ToString() +
                        "\r\n32-Bit Enable : " + applicationPool.Enable32BitAppOnWin64.ToString()
        }
      };

      // As with virtual directories, the items are kept sorted by pool name after each insert.
      collection.Items.Add(item);

      // Sort items
      collection.Items.Sort(
   delegate (Item itm1, Item itm2)
   {
     return ((Gallerel.Libraries.Models.Update.AutocompleteInformation)itm1.Data).Value.CompareTo(((Gallerel.Libraries.Models.Update.AutocompleteInformation)itm2.Data).Value);
   }
);
    }

    LogDebug("WebApplicationSearchApplicationPool Response_Ok_WithEtag");
    var returnValue = Response_Ok_WithEtag(collection);
    return returnValue;
  }

  /// <summary>
  /// Gallerel WebApplicationInstall
  /// </summary>
  public ApiCollection WebApplicationInstall(WebApplication application)
  {
    // Logged before the authentication check, so even rejected requests leave a start entry.
    LogDebug($"Start the installation of Web Application '{application.Filename}'");

    //// Check if the caller has the correct API Key
    if (!IsAuthenticated())
    {
      LogInformation("WebApplicationInstall Response_Unauthorized");
      return Response_Unauthorized();
    }

    try
    {
      // Uploaded packages are looked up relative to the folder holding the entry assembly, not the
      // current working directory.
      string applicationPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

      // The database check runs only when the request names a database; a missing database stops
      // the install with a 500.
      if (application.Database != null)
      {
        LogDebug($"Checking the database connection to '{application.Database.Name}'");

        // `_settings` is passed by ref, so `Exists` can replace the shared settings field that
        // later calls on this instance read.
        if (!Helpers.DatabaseHelper.Exists(application.Database, ref _settings))
        {
          return Response_InternalServerError("500", $"The database '{application.Database.Name}' is missing on server '{application.Database.Server}'", "Cannot perform the installation");
        }
      }
      
      var uploadRoot = Path.Combine(applicationPath, "upload");
      // The expected layout is upload/<Version>/<Filename>, where the version folder name comes
      // from `Version.ToString()`.
      var versionFolder = Path.Combine(uploadRoot, application.Version.ToString());
      var zipName = Path.Combine(versionFolder, application.Filename);
      // Both levels are checked, so neither the version string nor the file name can move the zip
      // path out of its folder. A Filename of "..\\..\\x.zip" resolves above the version folder
      // and gets a 400.
      if (!IsInsideFolder(versionFolder, uploadRoot) || !IsInsideFolder(zipName, versionFolder))
      {
        LogInformation("WebApplicationInstall Response_BadRequest The file name is not valid");
        return Response_BadRequest("400", "Invalid parameter", "The parameter 'Filename' must name a file in the upload folder!");
      }

      // `GetInstallPath` reports failure through the out parameter; a non-null `errorResponse` is
      // returned unchanged.
      var installPath = GetInstallPath(application.Server, application.Path, out var errorResponse);
      if (errorResponse != null)
        return errorResponse;

      // Without an Account, the install runs under the service identity.
      if (application.Account == null)
      {
        InternalWebApplicationInstall(application, zipName, installPath);
      }
      else
      {
        // Here the account is validated only after the database, zip path and install path checks
        // have passed.
        if (!application.Account.IsValid(out var errorMessage))
        {
          return Response_BadRequest("400", "Account is not valid", "The Account is not valid. Error: '" + errorMessage + "'");
        }

        using (Impersonation.WithAccountv2(application.Account.Name, application.Account.Password, Impersonation.LogonTypes.NewCredential))
        {
          LogDebug("Run with impersonation as user: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name);

          InternalWebApplicationInstall(application, zipName, installPath);
        }
      }

      // The upload is cleaned up only after `InternalWebApplicationInstall` returns. If it throws,
      // control goes to the catch and this call is skipped.
      CleanupUploadFolder(zipName);

      // Success is reported as a single true item.
      return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
    }
    catch (Exception ex)
    {
      LogError("WebApplicationInstall Response_Exception", ex);
      return Response_Exception(ex);
    }
  }

  /// <summary>
  /// Returns true when `path`, after full-path normalisation, lies under `folder`. Segments such as
  /// ".." are resolved by `GetFullPath` before the comparison.
  /// </summary>
  private static bool IsInsideFolder(string path, string folder)
  {
    var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
    var fullPath = Path.GetFullPath(path);
    return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// Gallerel WebApplicationUpdate
  /// </summary>
  public ApiCollection WebApplicationUpdate(WebApplication application)
  {
    // Passes null as the second argument to the two-parameter `WebApplicationUpdate` overload.
    return WebApplicationUpdate(application, null);
  }
}
