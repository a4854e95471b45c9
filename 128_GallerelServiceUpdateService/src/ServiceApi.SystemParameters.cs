/*
 * Exposes service operations that read and write system parameter rows, manage administrator
 * users, and test whether a Windows service host can be reached. Every operation except
 * AdministratorsSetAll follows the same path: check IsAuthenticated, validate the input, and call
 * a helper, either directly or inside a Windows impersonation scope when an Account is supplied.
 * The result is then wrapped in an ApiCollection through Response_Ok_WithEtag. Any exception
 * thrown inside those operations is logged and returned as Response_Exception instead of escaping.
 * SystemParametersSet also normalizes and checks the value for each known key, and protects
 * webhook secrets, before it saves.
 */
using Gallerel.Libraries.Common.Windows.Security;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Update.Gallerel.Config;
using Gallerel.Libraries.Models.Update.Types;
using Gallerel.Libraries.Service;
using Newtonsoft.Json;
using Gallerel.Service.UpdateService.Contracts;
using Gallerel.Service.UpdateService.Extensions;
using Gallerel.Service.UpdateService.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;


namespace Gallerel.Service.UpdateService
{
    public partial class ServiceApi : ServiceApiBase, IUpdateServiceContract
    {
        #region SystemParameters methods

        /// <summary>
        /// Get all SystemParameter entries
        /// </summary>
        public ApiCollection SystemParametersGetAll(Database database)
        {
            // Authentication is checked before any input validation, so an unauthenticated caller
            // gets Response_Unauthorized even when database is null. Every later step is inside
            // the try, so a connection or helper failure is logged and returned as
            // Response_Exception.
            try
            {
                if (IsAuthenticated() == false)
                {
                    LogInformation("SystemParametersGetAll Response_Unauthorized");

                    return Response_Unauthorized();
                }

                // Validate parameter
                if (database == null)
                {
                    LogInformation("SystemParametersGetAll Response_BadRequest The systemParameter parameter 'Database' is missing");

                    return Response_BadRequest("400", "Missing parameter", "The systemParameter parameter 'Database' must be set!");
                }

                List<SystemParameter> resultSet;

                // A null Account means the helper runs under the service's own identity. Otherwise
                // the same helper call is made inside an impersonation scope for that account.
                if (database.Account == null)
                {
                    // Run without using impersonation.
                    resultSet = SystemParametersHelper.GetValues(database.GetConnectionString());
                }
                else
                {
                    // Run with impersonation

                    if (!database.Account.IsValid(out var errorMessage))
                    {
                        // IsValid runs before any logon attempt, so a malformed account gets a 400
                        // carrying its errorMessage rather than failing inside the impersonation
                        // call.
                        return Response_BadRequest("400", "Account is not valid", "The Account is not valid error: '" + errorMessage + "'");
                    }

                    // The discarded using variable keeps the impersonation alive until the end of
                    // this else block, so both the debug log and the helper call run under it.
                    // Disposal ends it when the block exits, and this also happens when the helper
                    // throws. LOGON32_LOGON_NEW_CREDENTIALS is the Windows logon type whose
                    // credentials apply to outbound network connections.
                    using var _ = Impersonation.WithAccountv2(database.Account.Name, database.Account.Password, Impersonation.LogonTypes.LOGON32_LOGON_NEW_CREDENTIALS);

                    LogDebug("Run with impersonation as user: " + WindowsIdentity.GetCurrent().Name);

                    resultSet = SystemParametersHelper.GetValues(database.GetConnectionString());
                }

                // Each SystemParameter is wrapped unchanged as the Data of one Item. An empty
                // result set still returns OK with an empty Items list.
                var collection = new Collection { Items = new List<Item>() };

                foreach (var setting in resultSet)
                {
                    // Create the Write Collection objects.
                    var item = new Item { Data = setting };

                    collection.Items.Add(item);
                }

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception exception)
            {
                LogError("SystemParametersGetAll Response_Exception", exception);

                return Response_Exception(exception);
            }
        }


        /// <summary>
        /// Returns SystemParameter from database 
        /// </summary>
        public ApiCollection SystemParametersGet(SystemParameter systemParameter)
        {
            // Database is checked before Key. If systemParameter itself is null, the first
            // dereference throws, and the catch returns the exception as Response_Exception.
            try
            {
                if (IsAuthenticated() == false)
                {
                    LogInformation("SystemParametersGet Response_Unauthorized");

                    return Response_Unauthorized();
                }

                // Validate parameter
                if (systemParameter.Database == null)
                {
                    LogInformation("SystemParametersGet Response_BadRequest The systemParameter parameter 'Database' is missing");

                    return Response_BadRequest("400", "Missing parameter", "The systemParameter parameter 'Database' must be set!");
                }

                // Validate parameter
                if (string.IsNullOrWhiteSpace(systemParameter.Key)) // What key do we want?
                {
                    LogInformation("SystemParametersGet Response_BadRequest The systemParameter parameter 'Key' is missing");

                    return Response_BadRequest("400", "Missing parameter", "The systemParameter parameter 'Key' must be set!");
                }

                // GetValue yields only a string, and that string is the whole payload of the
                // single-item response. SystemParametersGetInfo calls Get instead, so it can
                // return the full SystemParameter.
                string value;

                if (systemParameter.Database.Account == null)
                {
                    // Run without using impersonation.
                    value = SystemParametersHelper.GetValue(systemParameter.Database.GetConnectionString(), systemParameter); // What value do we want?
                }
                else
                {
                    // Run with impersonation

                    if (!systemParameter.Database.Account.IsValid(out var errorMessage))
                    {
                        return Response_BadRequest("400", "Account is not valid", "The Account is not valid error: '" + errorMessage + "'");
                    }

                    using var _ = Impersonation.WithAccountv2(systemParameter.Database.Account.Name, systemParameter.Database.Account.Password, Impersonation.LogonTypes.LOGON32_LOGON_NEW_CREDENTIALS);

                    LogDebug("Run with impersonation as user: " + WindowsIdentity.GetCurrent().Name);

                    value = SystemParametersHelper.GetValue(systemParameter.Database.GetConnectionString(), systemParameter);
                }

                // The value is passed on exactly as the helper returned it, with no separate
                // not-found handling at this level.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(value));
            }
            catch (Exception exception)
            {
                LogError("SystemParametersGet Response_Exception", exception);

                return Response_Exception(exception);
            }
        }

        /// <summary>
        /// Returns SystemParameter from database with all information in the object
        /// </summary>
        public ApiCollection SystemParametersGetInfo(SystemParameter systemParameter)
        {
            // Validation and impersonation mirror SystemParametersGet. Only the helper call
            // differs: it returns the whole SystemParameter instead of its value string.
            try
            {
                if (IsAuthenticated() == false)
                {
                    LogInformation("SystemParametersGet Response_Unauthorized");

                    return Response_Unauthorized();
                }

                // Validate parameter
                if (systemParameter.Database == null)
                {
                    LogInformation("SystemParametersGetInfo Response_BadRequest The systemParameter parameter 'Database' is missing");

                    return Response_BadRequest("400", "Missing parameter", "The systemParameter parameter 'Database' must be set!");
                }

                // Validate parameter
                if (string.IsNullOrWhiteSpace(systemParameter.Key)) // What key do we want?
                {
                    LogInformation("SystemParametersGetInfo Response_BadRequest The systemParameter parameter 'Key' is missing");

                    return Response_BadRequest("400", "Missing parameter", "The systemParameter parameter 'Key' must be set!");
                }

                // The response carries the object read back from the database, not the request
                // object that supplied the Key.
                SystemParameter value;

                if (systemParameter.Database.Account == null)
                {
                    // Run without using impersonation.
                    value = SystemParametersHelper.Get(systemParameter.Database.GetConnectionString(), systemParameter);
                }
                else
                {
                    // Run with impersonation

                    if (!systemParameter.Database.Account.IsValid(out var errorMessage))
                    {
                        return Response_BadRequest("400", "Account is not valid", "The Account is not valid error: '" + errorMessage + "'");
                    }

                    using var _ = Impersonation.WithAccountv2(systemParameter.Database.Account.Name, systemParameter.Database.Account.Password, Impersonation.LogonTypes.LOGON32_LOGON_NEW_CREDENTIALS);

                    LogDebug("Run with impersonation as user: " + WindowsIdentity.GetCurrent().Name);

                    value = SystemParametersHelper.Get(systemParameter.Database.GetConnectionString(), systemParameter);
                }

                return Response_Ok_WithEtag(CreateCollection_SingleOk(value));
            }
            catch (Exception exception)
            {
                LogError("SystemParametersGetInfo Response_Exception", exception);

                return Response_Exception(exception);
            }
        }


        /// <summary>
        /// Creates or Updates  the value for the SystemParameter item in database
        /// </summary>
        public ApiCollection SystemParametersSet(SystemParameter systemParameter)
        {
            // The order of steps matters: authentication, then the Database and Key checks, then
            // normalization of Value for each key, and only then the save. A value that is
            // rejected therefore never reaches the database.
            try
            {
                LogDebug("Start SystemParametersSet");

                if (IsAuthenticated() == false)
                {
                    LogInformation("SystemParametersSet Response_Unauthorized");

                    return Response_Unauthorized();
                }

                // Validate parameter
                if (systemParameter.Database == null)
                {
                    LogInformation("SystemParametersSet Response_BadRequest The systemParameter parameter 'Database' is missing");

                    return Response_BadRequest("400", "Missing parameter", "The systemParameter parameter 'Database' must be set!");
                }

                // Validate parameter
                if (string.IsNullOrWhiteSpace(systemParameter.Key)) // What key do we want?
                {
                    LogWarning("SystemParametersSet Response_BadRequest The systemParameter parameter 'Key' is missing");

                    return Response_BadRequest("400", "Missing parameter", "The systemParameter parameter 'Key' must be set!");
                }

                // There is no default case, so any key not listed here is saved with Value exactly
                // as sent. For the listed keys, Value is rewritten in place, and the save below
                // uses that rewritten value.
                switch (systemParameter.Key)
                {
                    case "LogDatabaseRecovery":
                        {
                            // Validate parameter
                            if (string.IsNullOrWhiteSpace(systemParameter.Value))
                            {
                                return Response_BadRequest("400", "Invalid", "Empty string is not allowed. Value for system parameter 'LogDatabaseRecovery' must be either 'SIMPLE' or 'FULL'");
                            }

                            // The value is uppercased and then trimmed, so input such as ' full '
                            // is stored as 'FULL'. Only the two exact results 'SIMPLE' and 'FULL'
                            // pass the check below.
                            systemParameter.Value = systemParameter.Value.ToUpper().Trim();

                            if (systemParameter.Value is not ("SIMPLE" or "FULL"))
                            {
                                return Response_BadRequest("400", "Invalid", "Value for system parameter 'LogDatabaseRecovery' must be either 'SIMPLE' or 'FULL'");
                            }

                            break;
                        }
                    // These keys hold boolean flags. After lowering and trimming, ' True ' becomes
                    // 'true', which bool.TryParse accepts, and that form is the one stored. Other
                    // text, such as 'yes' or '1', fails TryParse and gets a 400.
                    case "AllowExport":
                    case "AllowRepair":
                    case "AllowRepositoryAutomapping":
                    case "AllowResubmit":
                    case "MaintenanceMode":
                    case "StylesheetScriptsEnabled":
                    case "UseActiveDirectoryGroups":
                    case "UseContracts":

                        {
                            // Validate parameter
                            if (string.IsNullOrWhiteSpace(systemParameter.Value))
                            {
                                return Response_BadRequest("400", "Invalid", "Empty string is not allowed. Value for system parameter '" + systemParameter.Key + "' must be either 'true' or 'false'");
                            }

                            systemParameter.Value = systemParameter.Value.ToLower().Trim();

                            if (!bool.TryParse(systemParameter.Value, out _))
                            {
                                return Response_BadRequest("400", "Invalid", "String is not allowed. Value for system parameter '" + systemParameter.Key + "' must be either 'true' or 'false'");
                            }

                            break;
                        }
                    // These keys hold integer settings. The trimmed Value must parse as an int, so
                    // text outside the int range, such as '3000000000', fails TryParse and is
                    // rejected.
                    case "CleanUpTimerInterval":
                    case "DaysToKeepErrorEventsWithoutData":
                    case "DaysToKeepMessageContextDefault":
                    case "DaysToKeepLogAudits":
                    case "DaysToKeepMonitorEvents":
                    case "DaysToSplitDatabaseOn":
                    case "MessageProcessingBatchSize":
                    case "MessageProcessingMaxBodySize":
                    case "MessageProcessingTimerInterval":
                    case "SizeToSplitDatabaseOn":

                        {
                            // Validate parameter
                            if (string.IsNullOrWhiteSpace(systemParameter.Value))
                            {
                                return Response_BadRequest("400", "Invalid", "Empty string is not allowed. Value for system parameter '" + systemParameter.Key + "' must be a positive integer");
                            }

                            // Lowercasing leaves digits unchanged. Only the Trim has an effect, so
                            // ' 30 ' is stored as '30'.
                            systemParameter.Value = systemParameter.Value.ToLower().Trim();

                            // Retention days may be 0, as the web API's SystemParameterIntegerRules allow.
                            if (!int.TryParse(systemParameter.Value, out var intValue) || intValue < (systemParameter.Key.StartsWith("DaysToKeep", StringComparison.Ordinal) ? 0 : 1))
                            {
                                // The lower bound is 0 for keys that begin with 'DaysToKeep' and 1
                                // for all the others. So DaysToKeepLogAudits=0 passes, while
                                // CleanUpTimerInterval=0 and DaysToSplitDatabaseOn=0 both get this
                                // 400.
                                return Response_BadRequest("400", "Invalid", "String is not allowed. Value for system parameter '" + systemParameter.Key + "' must be a positive integer");
                            }

                            break;
                        }
                    // Value holds the webhook settings as JSON. The settings are parsed, their
                    // authentication secrets are protected, and the result is serialized back into
                    // Value before the save.
                    case "ResendWebhookSettings":

                        {

                            // WebhookAuthenticationConverter turns each Authentication into its
                            // concrete type, which lets the casts below reach ClientSecret or
                            // Password. Malformed JSON makes Json.NET throw, and the catch returns
                            // that as Response_Exception.
                            var webhookSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<ResendWebhookSettings>(systemParameter.Value, new JsonSerializerSettings
                            {
                                Converters = new List<JsonConverter>() { new WebhookAuthenticationConverter() } // For derived types (Authentication classes)
                            });

                            // A webhook with no Authentication is left unchanged. So is a webhook
                            // whose Type is neither 'client_credentials' nor 'basic'.
                            foreach (var webhook in webhookSettings.Webhooks)
                            {
                                if (webhook.Authentication == null)
                                {
                                    continue;
                                }

                                if (webhook.Authentication.Type == "client_credentials")
                                {
                                    var oauth2ClientcredentialsAuthentication = webhook.Authentication as ClientCredentialsAuth;

                                    // The Protected flag keeps this step from repeating. A secret
                                    // already marked protected, for example in settings read back
                                    // and sent again, is not protected a second time.
                                    if (!webhook.Authentication.Protected)
                                    {
                                        oauth2ClientcredentialsAuthentication.ClientSecret = oauth2ClientcredentialsAuthentication.ClientSecret.Protect();

                                        webhook.Authentication.Protected = true;
                                    }
                                }
                                else if (webhook.Authentication.Type == "basic")
                                {
                                    var basicAuthentication = webhook.Authentication as BasicAuth;

                                    // The basic type follows the same rule: only an unprotected
                                    // Password is replaced with its Protect() result and then
                                    // flagged as protected.
                                    if (!webhook.Authentication.Protected)
                                    {
                                        basicAuthentication.Password = basicAuthentication.Password.Protect();

                                        webhook.Authentication.Protected = true;
                                    }
                                }
                            }

                            // The settings are serialized with default serializer settings. The
                            // stored Value therefore carries the protected secrets and the
                            // Protected flags, not the text the caller sent.
                            var newValue = Newtonsoft.Json.JsonConvert.SerializeObject(webhookSettings);

                            systemParameter.Value = newValue;

                            break;
                        }

                }

                // The connection string is built once and used by both branches. Save receives the
                // request object together with its normalized Value.
                var connectionString = systemParameter.Database.GetConnectionString();

                if (systemParameter.Database.Account == null)
                {
                    // Run without using impersonation.
                    SystemParametersHelper.Save(connectionString, systemParameter, systemParameter.Value);
                }
                else
                {
                    // Run with impersonation

                    if (!systemParameter.Database.Account.IsValid(out var errorMessage))
                    {
                        // The account is checked only after the value checks, so an invalid value
                        // is reported before an invalid account.
                        return Response_BadRequest("400", "Account is not valid", "The Account is not valid error: '" + errorMessage + "'");
                    }

                    using var _ = Impersonation.WithAccountv2(systemParameter.Database.Account.Name, systemParameter.Database.Account.Password, Impersonation.LogonTypes.LOGON32_LOGON_NEW_CREDENTIALS);

                    LogDebug("Run with impersonation as user: " + WindowsIdentity.GetCurrent().Name);

                    SystemParametersHelper.Save(connectionString, systemParameter, systemParameter.Value);
                }

                LogDebug("SystemParametersSet Response_Ok_WithEtag true");

                // Success returns only true; the stored value is not echoed back.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
            }
            catch (Exception exception)
            {
                LogError("SystemParametersSet Response_Exception", exception);

                return Response_Exception(exception);
            }
        }

        #endregion

        #region Administrator Source methods

        /// <summary>
        /// Set all Administrator accounts 
        /// </summary>
        /// <param name="inputData">An object with required input for this method</param>
        public ApiCollection AdministratorsSetAll(InstallConfigureAdminSource inputData)
        {
            // One Guid is generated per call and passed to every userManager.Save below, so all
            // saves from the same call share it. Exceptions from UserManager are not caught in
            // this method and reach the caller.
            var databaseId = Guid.NewGuid();

            var database = inputData.Database;
            var administrators = inputData.Administrators;

            // UserManager is built from the plain connection string and inputData.CurrentUser. No
            // impersonation scope is opened here, even when Database has an Account.
            var userManager = new UserManager(database.GetConnectionString(), inputData.CurrentUser);

            // dbUsers is read once before the loop, so users created inside the loop are not in
            // it. A DomainUserName that appears twice in Administrators reaches the create branch
            // again on its second occurrence.
            IList<Gallerel.Libraries.Model.Config.User> dbUsers = userManager.GetAll();

            //Get Administrator role
            var role = new Gallerel.Libraries.Model.Config.Role { RoleId = 0 };

            // RoleId 0 serves as the administrator role throughout. The role object sent to Save
            // carries only that id, and the final query reads users by RoleId 0.
            foreach (var user in administrators)
            {
                Gallerel.Libraries.Model.Config.User user2Save;
                // An existing user is found by DomainUserName, through Strings.Compare with its
                // third argument true, not by user id.
                var dbUser = dbUsers.FirstOrDefault(a => Gallerel.Libraries.Common.Generic.Strings.Compare(a.DomainUserName, user.DomainUserName, true));
                // There are three outcomes. An unknown name is created with only the administrator
                // role. A known administrator is saved only when inactive, to reactivate it. A
                // known user without the role gets the role appended and is activated.
                if (dbUser == null)
                {
                    user2Save = new Gallerel.Libraries.Model.Config.User
                    {
                        DomainUserName = user.DomainUserName,
                        Description = user.Description,
                        Roles = new List<Gallerel.Libraries.Model.Config.Role>() { role }
                    };

                    userManager.Save(user2Save, databaseId);
                }
                else
                {
                    if (dbUser.Roles.Any(r => r.RoleId == 0))
                    {
                        if (!dbUser.IsActive)
                        {
                            // Only save if not active -> Make sure it is active
                            dbUser.IsActive = true;
                            userManager.Save(dbUser, databaseId);
                        }
                    }
                    else
                    {
                        // The user's existing roles are kept, and the administrator role is added
                        // alongside them.
                        dbUser.Roles.Add(role);
                        dbUser.IsActive = true;

                        userManager.Save(dbUser, databaseId);
                    }
                }
            }

            //Get Administrator
            var userList = userManager.GetAllByRoleId(0).Select(i => new Item { Data = i }).ToList();

            // The response lists every user that holds RoleId 0 after the saves. That can include
            // administrators not named in the input. The response is built directly, not through
            // Response_Ok_WithEtag.
            var result = new ApiCollection { Collection = new Collection() { Items = userList } };

            return result;
        }

        /// <summary>
        /// Get all Administrator accounts 
        /// </summary>
        public ApiCollection AdministratorsGetAll(Database database)
        {
            // This reads users through UsersHelper, with the same authentication, validation and
            // impersonation pattern as the system parameter reads.
            try
            {
                LogDebug("Start AdministratorsGetAll");

                if (IsAuthenticated() == false)
                {
                    LogInformation("AdministratorsGetAll Response_Unauthorized");

                    return Response_Unauthorized();
                }

                // Validate parameter
                if (database == null)
                {
                    LogInformation("AdministratorsGetAll Response_BadRequest The systemParameter parameter 'Database' is missing");

                    return Response_BadRequest("400", "Missing parameter", "The systemParameter parameter 'Database' must be set!");
                }

                List<User> resultSet;

                if (database.Account == null)
                {
                    // Run without using impersonation.
                    resultSet = UsersHelper.GetValues(database.GetConnectionString());
                }
                else
                {

                    // Run with impersonation

                    if (!database.Account.IsValid(out var errorMessage))
                    {
                        return Response_BadRequest("400", "Account is not valid", "The Account is not valid error: '" + errorMessage + "'");
                    }

                    using var _ = Impersonation.WithAccountv2(database.Account.Name, database.Account.Password, Impersonation.LogonTypes.LOGON32_LOGON_NEW_CREDENTIALS);

                    LogDebug("Run with impersonation as user: " + WindowsIdentity.GetCurrent().Name);

                    resultSet = UsersHelper.GetValues(database.GetConnectionString());
                }

                // Each user is projected to an anonymous object holding only UserId,
                // DomainUserName and Description. No other User field is serialized into the
                // response.
                var collection = new Collection { Items = new List<Item>() };

                foreach (var user in resultSet)
                {
                    // Create the Write Collection objects.
                    var item = new Item
                    {
                        Data = new { UserId = user.UserId, user.DomainUserName, user.Description }
                    };
                    collection.Items.Add(item);
                }

                LogDebug("AdministratorsGetAll Response_Ok_WithEtag");

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception exception)
            {
                LogError("AdministratorsGetAll Response_Exception", exception);

                return Response_Exception(exception);
            }
        }

        /// <summary>
        /// Creates or Updates an administrator in the database 
        /// </summary>
        public ApiCollection AdministratorsSet(User user)
        {
            // Database and DomainUserName are required. The whole user object goes to
            // UsersHelper.Save as received, and the reply is only true on success.
            try
            {
                LogDebug("Start AdministratorsSet");

                if (IsAuthenticated() == false)
                {
                    LogInformation("AdministratorsSet Response_Unauthorized");

                    return Response_Unauthorized();
                }

                // Validate parameter
                if (user.Database == null)
                {
                    LogInformation("AdministratorsSet Response_BadRequest The user parameter 'Database' is missing");

                    return Response_BadRequest("400", "Missing parameter", "The user parameter 'Database' must be set!");
                }

                // Validate parameter
                if (string.IsNullOrWhiteSpace(user.DomainUserName))
                {
                    LogInformation("AdministratorsSet Response_BadRequest The user parameter 'DomainUserName' is missing");

                    return Response_BadRequest("400", "Missing parameter", "The user parameter 'DomainUserName' must be set!");
                }

                if (user.Database.Account == null)
                {
                    // Run without using impersonation.
                    UsersHelper.Save(user.Database.GetConnectionString(), user);
                }
                else
                {
                    // Run with impersonation

                    if (!user.Database.Account.IsValid(out var errorMessage))
                    {
                        return Response_BadRequest("400", "Account is not valid", "The Account is not valid error: '" + errorMessage + "'");
                    }

                    using var _ = Impersonation.WithAccountv2(user.Database.Account.Name, user.Database.Account.Password, Impersonation.LogonTypes.LOGON32_LOGON_NEW_CREDENTIALS);

                    LogDebug("Run with impersonation as user: " + WindowsIdentity.GetCurrent().Name);

                    UsersHelper.Save(user.Database.GetConnectionString(), user);
                }

                LogDebug("AdministratorsSet Response_Ok_WithEtag true");

                return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
            }
            catch (Exception exception)
            {
                LogError("AdministratorsSet Response_Exception", exception);

                return Response_Exception(exception);
            }
        }

        #endregion

        #region Service connection methods

        /// <summary>
        /// Tests a connection to a Windows Service
        /// </summary>
        /// <param name="service">An model object with required information to check connection to service</param>
        public ApiCollection ServiceServerConnection(WindowsService service)
        {
            // Both a reachable and an unreachable server return OK, carrying true or false as the
            // single item. Only validation failures, account errors and exceptions produce other
            // responses.
            try
            {
                LogDebug("Start ServiceServerConnection");

                if (IsAuthenticated() == false)
                {
                    LogInformation("ServiceServerConnection Response_Unauthorized");

                    return Response_Unauthorized();
                }

                List<Error> errorList = new();

                // Validate parameters
                if (service == null)
                {
                    // A null service is answered at once with the generic 400, before the Server
                    // check below would dereference it.
                    errorList.Add(new Error { Title = "Missing parameter 'service'", Message = "The string parameter 'service' must be set" });

                    return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
                }

                // Each required field maps to null when present or to an Error when missing. Only
                // non-null entries are collected, and any collected entry yields the 400. Server
                // is the only field checked.
                Error[] requiredParameters = {
                        !string.IsNullOrWhiteSpace(service.Server) ? null : new Error { Title = "Missing service parameter 'Server'", Message = "The string parameter 'Server' must be set" },
                    };

                errorList.AddRange(requiredParameters.Where(q => q != null).ToList());

                if (errorList.Count > 0)
                {
                    return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
                }

                var canConnect = false;

                if (service.Account == null)
                {
                    // Run without using impersonation.
                    canConnect = ServiceHelper.ServerConnection(service);
                }
                else
                {
                    // Run with impersonation

                    if (!service.Account.IsValid(out var errorMessage))
                    {
                        return Response_BadRequest("400", "Account is not valid", "The Account is not valid: error '" + errorMessage + "'");
                    }

                    // This call uses the LOGON32_LOGON_NEW_CREDENTIALS_INBOUND logon type, where
                    // the database operations above use LOGON32_LOGON_NEW_CREDENTIALS.
                    using var _ = Impersonation.WithAccountv2(service.Account.Name, service.Account.Password, Impersonation.LogonTypes.LOGON32_LOGON_NEW_CREDENTIALS_INBOUND);

                    LogDebug("Run with impersonation as user: " + WindowsIdentity.GetCurrent().Name);

                    canConnect = ServiceHelper.ServerConnection(service);

                }

                // canConnect starts as false and takes whatever ServiceHelper returned in
                // whichever branch ran. A false result is reported as a normal OK response, not as
                // an error.
                if (canConnect)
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
            catch (Exception exception)
            {
                LogError("ServiceServerConnection Response_Exception", exception);

                return Response_Exception(exception);
            }
        }

        #endregion
    }
}
